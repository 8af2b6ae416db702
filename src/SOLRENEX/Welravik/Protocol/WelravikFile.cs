/*
 * Stores a protocol's text and description in a small binary file, chosen through Windows open and
 * save dialogs or given by path. The layout is the Header string, the Int32 Version, then Protocol
 * and Description. BinaryWriter writes each string with a length prefix, and Load reads the fields
 * back in the same order.
 */
using System;
using System.IO;
using SOLRENEX.Utils.Loggers;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace SOLRENEX.Welravik.Protocol
{
  public class WelravikFile : WelravikProtocol
  {
    public const int Version = 1;
    public const string Header = "Welravik Protocol";
    public WelravikFile() : base()
    {
    }
    /// <summary>
    /// Copies both strings from another protocol, so an existing one can be written with Save.
    /// </summary>
    public WelravikFile(WelravikProtocol protocol)
    {
      this.Protocol = protocol.Protocol;
      this.Description = protocol.Description;
    }
    public bool Load()
    {
      OpenFileDialog fileDialog = new OpenFileDialog();
      fileDialog.Title = "Open Protocol File";
      fileDialog.Filter = "protocol file (*.fyt)|*.fyt";
      fileDialog.DefaultExt = "fyt";
      if (fileDialog.ShowDialog() == DialogResult.OK)
      {
        return Load(fileDialog.FileName);
      }
      return false;

    }
    public bool Load(string fileName)
    {
      {
        using (var fstream = File.OpenRead(fileName))
        {
          using (BinaryReader reader = new BinaryReader(fstream))
          {
            var header = reader.ReadString();
            // A wrong header returns false and leaves Protocol and Description unchanged; I/O
            // errors and truncated files throw instead.
            if (header != WelravikFile.Header)
              return false;
            int ver = reader.ReadInt32();
            this.Protocol = reader.ReadString();
            this.Description = reader.ReadString();
          }
        }
        return true;
      }
    }
    public bool Save()
    {
      SaveFileDialog fileDialog = new SaveFileDialog();
      fileDialog.Title = "Save Protocol File";
      fileDialog.Filter = "protocol file (*.fyt)|*.fyt";
      fileDialog.DefaultExt = "fyt";
      // Returns whether the user confirmed the dialog; write errors from Save(fileName) propagate.
      var res = (fileDialog.ShowDialog() == DialogResult.OK);
      if (res)
      {
        Save(fileDialog.FileName);
      }
      return res;
    }
    public void Save(string fileName)
    {
      {
        using (var fstream = File.Create(fileName))
        {
          using (BinaryWriter writer = new BinaryWriter(fstream))
          {
            writer.Write(Header);
            writer.Write(Version);
            writer.Write(Protocol);
            writer.Write(Description);
          }
        }
      }
    }
  }
}
