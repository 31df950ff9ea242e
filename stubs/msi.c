/* Stand-in for Windows Installer (msi.dll): only MsiQueryProductState. A product counts as
   installed when its code is listed in the environment variable MSI_INSTALLED_PRODUCTS,
   codes separated by ';'. */
#include <stdlib.h>
#include <string.h>

#define INSTALLSTATE_UNKNOWN (-1)
#define INSTALLSTATE_DEFAULT 5

int MsiQueryProductState(const char *product)
{
    const char *list = getenv("MSI_INSTALLED_PRODUCTS");
    size_t len = strlen(product);

    while (list && *list)
    {
        const char *end = strchr(list, ';');
        size_t n = end ? (size_t)(end - list) : strlen(list);
        if (n == len && strncasecmp(list, product, len) == 0)
            return INSTALLSTATE_DEFAULT;
        list = end ? end + 1 : NULL;
    }
    return INSTALLSTATE_UNKNOWN;
}
