/*
 * Creates a new, randomly named folder in FenvaDorTests under the system temp path and returns its
 * path; these tests do not delete it.
 */
using System.IO;

namespace FenvaDor.Tests
{
	static class TempDir
	{
		public static string Make()
		{
			string dir = Path.Combine(Path.GetTempPath(), "FenvaDorTests", Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
