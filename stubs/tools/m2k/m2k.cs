// Plain stand-in for m2k.exe, the old program's layout converter (job 6 of JOBS.md).
using System;

static class M2k
{
	static int Main(string[] args)
	{
		throw new NotImplementedException();
	}
}
