using System;
using System.IO;

namespace ITLToSD.Tests
{
    // Each test gets its own folder under the temp path, removed after it.
    public abstract class TempFolder : IDisposable
    {
        protected string dir = Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString());
        protected TempFolder(){Directory.CreateDirectory(dir);}
        public void Dispose(){Directory.Delete(dir,true);}
    }
}
