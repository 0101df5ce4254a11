using System;
using System.IO;
using System.Threading;

namespace ITLToSD
{
    // The library's caller: copies one playlist of an iTunes library XML to a folder.
    // Example.exe <library.xml> <playlist name> <destination folder> [camouflage]
    public class Program
    {
        public static int Main(string[] args){
            if(args.Length < 3){
                Console.WriteLine("Example.exe <library.xml> <playlist name> <destination folder> [camouflage]");
                return 1;
            }
            ITLiblary lib = new ITLiblary();
            lib.ReadXMLFile(args[0]);
            ITLiblary.Playlist playlist = lib.findPlayList(args[1]);
            if(playlist == null){
                Console.WriteLine("No playlist named " + args[1] + ". Playlists:");
                foreach(ITLiblary.Playlist pl in lib.PlayLists) Console.WriteLine("  " + pl.Name);
                return 1;
            }
            bool camouflage = args.Length > 3 && args[3] == "camouflage";
            FileForward forward = new FileForward();
            foreach(int id in playlist.TrackIDList){
                ITLiblary.Track track = lib.getTrack(id);
                forward.EntryFile(track.FilePath,Path.Combine(args[2],Path.GetFileName(track.FilePath)),camouflage);
            }
            forward.start();
            while(forward.isActive()){
                Console.WriteLine(forward.getForwardindex() + "/" + forward.getForwardCount());
                Console.Write(forward.getLog());
                Thread.Sleep(500);
            }
            Console.Write(forward.getLog());
            return 0;
        }
    }
}
