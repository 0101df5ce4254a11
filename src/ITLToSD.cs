/*
 * Reads an XML property-list music library into arrays of tracks and playlists, then copies chosen
 * files on a background thread. ReadXMLFile scans the children of the root's first child, and for
 * each "key" element named Tracks or Playlists passes the element after it to a builder that
 * replaces the tracks or playlists array. The lookup methods depend on that call having run first.
 * FileForward queues copy jobs with EntryFile, runs them once with start, and reports progress
 * through getForwardindex, getForwardCount and a log that getLog drains. The worker thread and the
 * callers share copyList, index and log, and only the log is locked.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ITLToSD
{
    public class ITLiblary
    {
        public ITLiblary() { }

        public void ReadXMLFile(string filename){
            XmlDocument document = new XmlDocument();
            document.Load(filename);
            XmlElement documentElement = document.DocumentElement;
            // Only the direct children of the root's first child are checked, so a Tracks or
            // Playlists key nested any deeper is never found.
            XmlNodeList DEChildNode = documentElement.FirstChild.ChildNodes;
            foreach(XmlNode node in DEChildNode){
                if(node.Name =="key"){
                    switch(node.InnerText){
                        case "Tracks":
                            MakeTracklist(node.NextSibling);
                            break;
                        case "Playlists":
                            MakePlayList(node.NextSibling);
                            break;
                    }
                }
            }
        }



        private Track[] tracks;
        private Playlist[] playlists;
        public Playlist[] PlayLists{ get{return 
            playlists;}}
        /// <summary>
        /// Linear search by ID that returns null when nothing matches; tracks stays unset until
        /// ReadXMLFile has met a Tracks key.
        /// </summary>
        public Track getTrack(int TrackID){
            foreach(Track track in tracks){
                if(track.Track_ID == TrackID) return track;
            }
            return null;
        }
        public Playlist findPlayList(string name){
            foreach(Playlist pl in PlayLists){
                if(pl.Name == name) return pl;
            }
            return null;
        }
        /// <summary>
        /// An out-of-range index is caught and turned into null instead of an exception.
        /// </summary>
        public Playlist getPlayList(int index){
            try{
                return PlayLists[index];
            } catch {}
            return null;
        }

        /// <summary>
        /// Only "dict" children become tracks and every other child is skipped, so the array
        /// follows the document order of the track dicts.
        /// </summary>
        private void MakeTracklist(XmlNode tracksNode){
            ArrayList list = new ArrayList();
            XmlNodeList trackIdNodeList = tracksNode.ChildNodes;
            foreach(XmlNode trackIdNode in trackIdNodeList){
                if(trackIdNode.Name == "dict")  list.Add(MakeTrack(trackIdNode));
            }
            tracks = new Track[list.Count];
            list.CopyTo(tracks);
            
        }
        private Track MakeTrack(XmlNode trackNode){
            Track track = new Track();
            XmlNodeList trackDetas = trackNode.ChildNodes;
            // Each "key" is paired with the element after it: that element's name gives the type
            // (such as "integer" or "string") and its text gives the value.
            foreach(XmlNode decNode in trackDetas){
                if(decNode.Name == "key"){
                    string keyName = decNode.InnerText;
                    string type    = decNode.NextSibling.Name;
                    string value   = decNode.NextSibling.InnerText;
                    track.bindData(keyName,type,value);

                }
            }
            return track;
        }
        /// <summary>
        /// Every child of the list node becomes a Playlist. One without a Name or items keeps the
        /// defaults, "" and an empty array.
        /// </summary>
        private void MakePlayList(XmlNode listNode){
            ArrayList list = new ArrayList();
            XmlNodeList listKinds = listNode.ChildNodes;
            foreach(XmlNode l in listKinds){
                Playlist playlist = new Playlist();
                list.Add(playlist);
                XmlNodeList decNodes = l.ChildNodes;
                foreach(XmlNode decNode in decNodes){
                    if(decNode.Name == "key"){
                        if(decNode.InnerText == "Name") playlist.setname(decNode.NextSibling.InnerText);
                        if(decNode.InnerText == "Playlist Items"){
                            ArrayList tmpList = new ArrayList();
                            foreach(XmlNode trackid in decNode.NextSibling.ChildNodes){
                                // Each item must be an element whose second child holds the
                                // numeric ID. For example, <dict><key>Track
                                // ID</key><integer>42</integer></dict> adds 42. Text that is not a
                                // number makes int.Parse throw, and that stops the whole read.
                                tmpList.Add(int.Parse(trackid.FirstChild.NextSibling.InnerText));
                            }
                            int[] intlist = new int[tmpList.Count];
                            tmpList.CopyTo(intlist);
                            playlist.setList(intlist);
                        }
                    }
                }
            }
            playlists = new Playlist[list.Count];
            list.CopyTo(playlists);
        }

        public class Track
        {
            public Track(){}
            public int Track_ID    {get{return _Track_ID;}}
            public string Name     {get{return _Name;}}
            public string Artist   {get{return _Artist;}}
            public string Album    {get{return _Album;}}
            public string Genre    {get{return _Genre;}}
            public string Kind     {get{return _Kind;}}
            public string Location {get{return _Location;}}
            public int BitRate     {get{return _Bit_Rate;}}
            public string FilePath  {
                get{
                    string str = Uri.UnescapeDataString(_Location);
                    if(str.IndexOf("file://localhost/") == 0){
                        return str.Remove(0,"file://localhost/".Length);
                    } else {
                        return "";
                    }
                }
            }
            private int _Track_ID=0;
            private string _Name="";
            private string _Artist="";
            private string _Album="";
            private string _Genre="";
            private string _Kind="";
            private string _Location="";
            private int _Bit_Rate=0;

            internal void bindData(string keyName,string type,string value){
                // A library key maps to a private field by adding a leading underscore and
                // swapping spaces for underscores. "Track ID" becomes "_Track_ID" and "Bit Rate"
                // becomes "_Bit_Rate". Keys with no such instance field are dropped by the null
                // check below.
                keyName = "_"+keyName.Replace(" ","_");
                System.Reflection.FieldInfo field = this.GetType().GetField(keyName,
                    System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic);
                if(field == null) return;
                // Only the integer and string types are stored. Values of any other type leave the
                // field at its default.
                switch(type){
                    case "integer":
                        field.SetValue(this,int.Parse(value));
                        break;
                    case "string":
                        field.SetValue(this,value);
                        break;
                }
            }
        }
        public class Playlist
        {
            public Playlist(){}
            public string Name {get{return _Name;}}
            /// <summary>
            /// These are Track_ID values, which the owning library resolves through getTrack.
            /// </summary>
            public int[] TrackIDList {get{return _List;}}
            private string _Name = "";
            private int[] _List = new int[0];

            internal void setname(string name){_Name = name;}
            internal void setList(int[] list){_List = list;}
        }
    }






    public class FileForward
    {
        public FileForward(){}
        /// <summary>
        /// While this is non-null a run is in progress, and EntryFile, clear and start all decline
        /// to act.
        /// </summary>
        private Thread workThred;
        private string log;
        /// <summary>
        /// Counts the entries finished in the current run. The worker writes it without a lock, and
        /// it goes back to 0 when a run ends normally.
        /// </summary>
        private int index;
        private ArrayList copyList = new ArrayList();
        internal class CopySet
        {
            public string src;
            public string dst;
            public bool camouflage;
            internal CopySet(string src,string dst,bool camoflage)
            {
                this.src=src;
                this.dst=dst;
                this.camouflage=camoflage;
            }
        }

        /// <summary>
        /// ファイル転送予約を行います。 この関数の呼び出しを転送前に呼び出し完了させてください。
        /// </summary>
        /// <param name="src">コピー元のファイルのパス</param>
        /// <param name="dst">コピー先のファイルのパス(ファイルを含む)</param>
        /// <param name="camofrage"> ファイルを偽装するかどうか </param>
        /// <returns>予約に成功すればtrue,コピーが実行中ならfalse</returns>
        public bool EntryFile(string src,string dst,bool camofrage){
            if(workThred != null) return false;
            copyList.Add(new CopySet(src,dst,camofrage));
            return true;
        }
        /// <summary>
        /// ファイルの転送を開始します
        /// </summary>
        public void start(){
            if(workThred != null) return;
            // A thread is created only when none exists, so calling start again during a run does
            // nothing.
            workThred = new Thread(new ThreadStart(work));
            workThred.Start();
        }
        /// <summary>
        /// ファイルの転送を強制的に終了します
        /// </summary>
        public void stop(){
            Thread thread = workThred;
            if(thread == null) return;
            // Abort interrupts the worker wherever it is, possibly mid-copy. The worker's catch
            // logs the exception, but the runtime raises it again after that block, so the
            // worker's own reset is skipped and workThred is cleared here instead.
            thread.Abort();
            workThred = null;
        }
        private void addLog(string text){
            // The lock on this keeps the worker's append from interleaving with getLog's
            // read-and-reset.
            lock(this){log = log + text + "\r\n";}
        }
        /// <summary>
        /// Returns everything logged since the previous call and empties the buffer, so each line
        /// is handed out once. Before anything has been logged the result is null.
        /// </summary>
        public string getLog(){
            lock(this){
                string tmp = log;
                log = "";
                return tmp;
            }
        }
        public bool isActive(){
            if(workThred == null) return false;
            return true;
        }
        public int getForwardindex(){return index;}
        public int getForwardCount(){return copyList.Count;}

        public void clear(){
            // Like EntryFile, the list is left alone while the copy thread runs.
            if(workThred != null) return;
            copyList.Clear();
        }
        /// <summary>
        /// Opens an existing file and overwrites eight bytes starting at offset 472 with the fixed
        /// sequence below. If the file is shorter than 480 bytes, the write extends it.
        /// </summary>
        public void camoflage(string filename){
            FileStream stream = new FileStream(filename,FileMode.Open);
            BinaryWriter bw = new BinaryWriter(stream);
            
            byte[] bin = {0x00,0x01,0xF4,0x00,0x00,0x01,0xF4,0x00};
            bw.Seek(472 ,SeekOrigin.Begin);
            bw.Write(bin);
            bw.Close();
            stream.Close();
        }
        private void work(){
            // This is the write time for the first entry, and each later entry gets an earlier
            // one.
            DateTime time = DateTime.Now;
            try{
                index = 0;
                addLog("コピーを開始します");
                foreach(CopySet ent in copyList){
                    addLog(Path.GetFileName(ent.src)+" をコピーします");
                    // An existing destination is overwritten. A failed copy jumps to the outer
                    // catch and ends the run, so later entries are not copied.
                    File.Copy(ent.src,ent.dst,true);
                    if(ent.camouflage){
                        try{
                            // A failed patch is only logged, and the loop goes on with the next
                            // entry.
                            camoflage(ent.dst);
                        } catch {addLog("偽装に失敗したようです");}
                    }
                    // The stamp comes after the patch, so a patched copy keeps it too.
                    File.SetLastWriteTime(ent.dst,time);
                    index++;
                    // For example, with a start time of 12:00:00 the entries get 12:00:00,
                    // 11:59:50 and 11:59:40. Sorting newest-first by modification time therefore
                    // gives the queue order.
                    time = time.Subtract(new TimeSpan(0,0,0,10,0));
                }
                addLog("すべてのコピーを終了しました");
            } catch(Exception e){
                addLog("例外により停止しました");
                addLog(e.ToString());
                addLog(e.Message);
            }
            // Clearing workThred lets EntryFile, clear and start work again. copyList is kept, so
            // another start copies the same entries again.
            workThred = null;
            index = 0;
        }
    }
}
