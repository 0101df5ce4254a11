using System;
using System.IO;
using System.Threading;
using Xunit;

namespace ITLToSD.Tests
{
    public class FileForwardTests : TempFolder
    {
        private string Source(string name){
            byte[] data = new byte[600];
            for(int i=0;i<data.Length;i++) data[i] = (byte)(i*7+name.Length);
            string path = Path.Combine(dir,name);
            File.WriteAllBytes(path,data);
            return path;
        }
        private string Dst(string name){return Path.Combine(dir,"dst-"+name);}

        private static void WaitIdle(FileForward forward){
            for(int i=0;i<200 && forward.isActive();i++) Thread.Sleep(50);
            Assert.False(forward.isActive());
        }

        private static void AssertTenSecondSteps(string first,string second,string third){
            DateTime t = File.GetLastWriteTime(first);
            Assert.Equal(t.AddSeconds(-10),File.GetLastWriteTime(second));
            Assert.Equal(t.AddSeconds(-20),File.GetLastWriteTime(third));
        }

        [Fact]
        public void CopiesInOrderWithStepsAndLog(){
            FileForward forward = new FileForward();
            File.WriteAllText(Dst("b"),"old");
            foreach(string name in new string[]{"a","b","c"})
                Assert.True(forward.EntryFile(Source(name),Dst(name),false));
            Assert.Equal(3,forward.getForwardCount());
            forward.start();
            WaitIdle(forward);
            foreach(string name in new string[]{"a","b","c"})
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir,name)),File.ReadAllBytes(Dst(name)));
            AssertTenSecondSteps(Dst("a"),Dst("b"),Dst("c"));
            Assert.Equal(0,forward.getForwardindex());
            string log = forward.getLog();
            Assert.Equal("コピーを開始します\r\na をコピーします\r\nb をコピーします\r\nc をコピーします\r\nすべてのコピーを終了しました\r\n",log);
            Assert.Equal("",forward.getLog());
            forward.clear();
            Assert.Equal(0,forward.getForwardCount());
        }

        [Fact]
        public void MissingSourceStopsTheRest(){
            FileForward forward = new FileForward();
            forward.EntryFile(Source("a"),Dst("a"),false);
            forward.EntryFile(Path.Combine(dir,"missing"),Dst("missing"),false);
            forward.EntryFile(Source("c"),Dst("c"),false);
            forward.start();
            WaitIdle(forward);
            Assert.Contains("例外により停止しました",forward.getLog());
            Assert.True(File.Exists(Dst("a")));
            Assert.False(File.Exists(Dst("c")));
        }

        [Fact]
        public void CamouflagePatchesHeaderAndKeepsSteps(){
            FileForward forward = new FileForward();
            foreach(string name in new string[]{"a","b","c"}) forward.EntryFile(Source(name),Dst(name),true);
            forward.start();
            WaitIdle(forward);
            byte[] src = File.ReadAllBytes(Path.Combine(dir,"a"));
            byte[] dst = File.ReadAllBytes(Dst("a"));
            Array.Copy(new byte[]{0x00,0x01,0xF4,0x00,0x00,0x01,0xF4,0x00},0,src,472,8);
            Assert.Equal(src,dst);
            AssertTenSecondSteps(Dst("a"),Dst("b"),Dst("c"));
        }

        [Fact]
        public void StopAllowsEntryAndStartAgain(){
            FileForward forward = new FileForward();
            forward.EntryFile(Source("a"),Dst("a"),false);
            forward.start();
            forward.stop();
            Assert.False(forward.isActive());
            Assert.True(forward.EntryFile(Source("b"),Dst("b"),false));
            forward.start();
            WaitIdle(forward);
            Assert.True(File.Exists(Dst("b")));
        }
    }
}
