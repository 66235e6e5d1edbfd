using System;
using System.IO;

namespace ValraLor.API.FileSystem.Tests
{
    /// <summary>
    /// Gives each test its own new folder, deleted afterwards.
    /// </summary>
    public abstract class TempFolder : IDisposable
    {
        protected readonly string Dir = Directory.CreateTempSubdirectory("valralor").FullName;

        protected string PathOf(string name)
        {
            return Path.Combine(Dir, name);
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
