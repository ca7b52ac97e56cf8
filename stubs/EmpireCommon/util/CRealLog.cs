// Stand-in for the game's SDK: a player's log file, logpath/logname.
using System;
using System.IO;

namespace com.zennedex.empire.common.util.log {
   public class CRealLog {
      private readonly StreamWriter writer_;

      public CRealLog(string logpath, string logname) {
         if (!string.IsNullOrEmpty(logpath)) Directory.CreateDirectory(logpath);
         FileStream fs = new FileStream(Path.Combine(logpath ?? "", logname), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
         writer_ = new StreamWriter(fs);
         writer_.AutoFlush = true;
      }

      public void write(string line) {
         lock (writer_) writer_.WriteLine(line);
      }
   }

   public class CSubLog {
      private readonly string name_;
      private readonly CRealLog log_;

      public CSubLog(string name, CRealLog log) {
         name_ = name;
         log_ = log;
      }

      public void info(string msg) {
         log_.write(name_ + ": " + msg);
      }

      public void info(Exception e) {
         log_.write(name_ + ": " + e);
      }
   }
}
