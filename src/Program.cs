/*
 * Fetches a list file from a server (the first argument overrides the address), then downloads
 * each entry into an emptied data folder one at a time, skipping entries flagged REMOVE or
 * resolving outside that folder.
 */
using System;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Threading;

namespace MC_Data_Downloader {
  class Program {
    private static String data_url = "http://game-server.example/launcher/";
    private static String info_lst = "info.lst";
    private static String dir_prefix = "FC_Data/";

    static void Main(string[] args) {
      if (args.Length > 0) data_url = args[0];
      DirectoryInfo dir = Directory.GetParent(dir_prefix);
      // Because of the trailing slash, the parent resolved here is the data folder itself, so it
      // is deleted recursively.
      if (dir != null && dir.Exists) dir.Delete(true);

      DownloadFile(data_url+info_lst, info_lst);
      StreamReader sr = new StreamReader(info_lst);
      String line;
      while ((line = sr.ReadLine()) != null) {
        string[] buf = Regex.Split(line, ";;");
        // A six-field line maps source buf[0] to target buf[1], with its flag in buf[5]. A line
        // with three to five fields uses buf[0] for both, with its flag in buf[2].
        if (buf.Length == 6) {
          if (!buf[5].Equals("REMOVE") && InDataDir(buf[1]))
            DownloadFile(data_url+buf[0], dir_prefix+buf[1]);
        } else if (buf.Length > 2 && !buf[2].Equals("REMOVE") && InDataDir(buf[0]))
          DownloadFile(data_url+buf[0], dir_prefix+buf[0]);
      }
      sr.Close();
      File.Delete(info_lst);
      Console.Write("\nZakończono, naciśnij dowolny klawisz...");
      Console.ReadKey();
    }

    private static bool InDataDir(String file) {
      // Rejects names like "../x" that resolve outside the data folder.
      return Path.GetFullPath(dir_prefix+file).StartsWith(Path.GetFullPath(dir_prefix), StringComparison.Ordinal);
    }

    private static void DownloadFile(string url, string file) {
      DirectoryInfo dir = Directory.GetParent(file);
      if (dir != null && !dir.Exists) dir.Create();

      using (WebClient client = new WebClient()) {
        bool finished = false;
        Exception error = null;
        client.DownloadProgressChanged += new DownloadProgressChangedEventHandler((sender, e) => {Console.Write("Postęp pobierania: {0}%\r", e.ProgressPercentage);});
        client.DownloadFileCompleted += new AsyncCompletedEventHandler((sender, e) => {error = e.Error; finished = true;});
        Console.WriteLine("Pobieranie "+file);
        client.DownloadFileAsync(new Uri(url), file);
        while (!finished) Thread.Sleep(100);
        if (error != null) throw error;
      }
    }
  }
}
