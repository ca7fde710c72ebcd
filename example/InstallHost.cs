// Stand-in for the installer host (InstallUtil, or an MSI setup's custom action), which can't be
// had here: it does the host's part for ActionCopyFolders and no more.
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace CustomActions
{
    public class InstallHost
    {
        public static void Main(string[] args)
        {
            // InstallUtil keeps the saved state beside the assembly.
            string stateFile = Path.Combine(Path.GetDirectoryName(typeof(ActionCopyFolders).Assembly.Location), "CustomActions.InstallState");
            ActionCopyFolders action = new ActionCopyFolders();
            action.Context = new InstallContext();
            foreach (string arg in args)
            {
                string[] pair = arg.TrimStart('/').Split(new char[] { '=' }, 2);
                action.Context.Parameters[pair[0]] = pair.Length > 1 ? pair[1] : "";
            }
            BinaryFormatter formatter = new BinaryFormatter();
            if (action.Context.Parameters.ContainsKey("u"))
            {
                using (FileStream stream = File.OpenRead(stateFile))
                {
                    action.Uninstall((IDictionary)formatter.Deserialize(stream));
                }
                File.Delete(stateFile);
            }
            else
            {
                Hashtable state = new Hashtable();
                action.Install(state);
                action.Commit(state);
                using (FileStream stream = File.Create(stateFile))
                {
                    formatter.Serialize(stream, state);
                }
            }
        }
    }
}
