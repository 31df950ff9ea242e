/* Stand-in for Windows' kernel32: only AllocConsole, which Form1 calls before it prints its
   progress. The terminal the program runs in already is its console, so it just succeeds. */
int AllocConsole(void)
{
    return 1; /* TRUE */
}
