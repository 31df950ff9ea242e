// Stand-in for one of the DirectX 9 managed assemblies (Microsoft.DirectX, Microsoft.DirectX.Direct3D,
// Microsoft.DirectX.Direct3DX) that Form1's library check loads: empty, with only the name (given by
// the build, see build.sh) and the version the check asks for.
#if D3DX
[assembly: System.Reflection.AssemblyVersion("1.0.2911.0")]
#else
[assembly: System.Reflection.AssemblyVersion("1.0.2902.0")]
#endif
