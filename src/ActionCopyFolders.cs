/*
 * Installer custom action that copies the folder tree named by the DEMO_SourceDir parameter into a
 * fixed target folder, marks some template files read-only, and on uninstall deletes the copied
 * files. Install stores the source and target paths in the saved state, and Uninstall reads
 * targetDir back from it, so Install must have run first. CopyAll and RemoveAll walk the tree
 * recursively, and dumpdata writes the saved state and context parameters to a log file.
 */
using Microsoft.Win32;
using System;
using System.Configuration.Install;
using System.IO;
using System.Security.Principal;

namespace CustomActions
{
  [System.ComponentModel.RunInstaller(true)]
    public class ActionCopyFolders : Installer
    {
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // The DEMO_SourceDir parameter must be passed to the action, because ToString is
            // called on its value directly.
            String sourceDir = Context.Parameters["DEMO_SourceDir"].ToString();
            string targetDir = @"C:\1Droid";
            // Add throws if the key already exists; targetDir is the key Uninstall depends on.
            stateSaver.Add("sourceDir", sourceDir);
            stateSaver.Add("targetDir", targetDir);

            DirectoryInfo source = new DirectoryInfo(sourceDir);
            DirectoryInfo target = new DirectoryInfo(targetDir);

            CopyAll(source, target);

            // Only top-level folders whose full path contains "Templates" (case-sensitive) are
            // checked, and only files exactly one level below them are marked:
            // C:\1Droid\Templates\A\x.txt becomes read-only, while C:\1Droid\Templates\y.txt does
            // not.
            foreach (var dr in target.GetDirectories())
            {
                if(dr.FullName.Contains("Templates"))
                {
                    foreach (var drInner in dr.GetDirectories())
                    {
                        foreach (var f in drInner.GetFiles())
                        {
                            f.IsReadOnly = true;
                        }
                    }

                }
            }

        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);
            // The path comes from the saved state written by Install, not from the current
            // parameters.
            RemoveAll(new DirectoryInfo(savedState["targetDir"].ToString()));
        }

        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
        }

        public void dumpdata(System.Collections.IDictionary savedState)
        {
            // The false argument overwrites the log on each call instead of appending.
            StreamWriter writer = new StreamWriter(@"C:\Temp\Install1DroidController.log", false);
            writer.WriteLine("savedState count : " + savedState.Count.ToString());
            writer.WriteLine("savedState keys : " + savedState.Keys.Count.ToString());
            writer.WriteLine("savedState values : " + savedState.Values.Count.ToString());
            foreach (string k in savedState.Keys)
            {
                writer.WriteLine("savedState key[" + k + "]= " + savedState[k].ToString());
            }


            writer.WriteLine("Context Parameters");
            writer.WriteLine("Count : " + Context.Parameters.Count.ToString());
            writer.WriteLine("Keys : " + Context.Parameters.Keys.Count.ToString());
            writer.WriteLine("Values : " + Context.Parameters.Values.Count.ToString());
            foreach (string k in Context.Parameters.Keys)
            {
                writer.WriteLine("ContextKey [" + k + "]=" + Context.Parameters[k].ToString());
            }

            writer.Flush();
            writer.Close();
        }


     public void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                // Creating the target here lets the copy start into a folder that does not exist
                // yet.
                if (!Directory.Exists(target.FullName))
                {
                    Directory.CreateDirectory(target.FullName);
                }

                // Copy each file into it's new directory.
                foreach (FileInfo fi in source.GetFiles())
                {
                    try
                    {
                        // CopyTo without overwrite throws when the file already exists, and the
                        // catch below skips it, so any file already in the target is kept.
                        fi.CopyTo(Path.Combine(target.ToString(), fi.Name));
                    }
                    catch (Exception ex)
                    {
                        // Ignore if it fails
                    }

                }

                // Copy each subdirectory using recursion.
                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {
                    // CreateSubdirectory also succeeds when the folder already exists, so a rerun
                    // into a partly filled target still recurses.
                    DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                    // An IOException from any nested level is rethrown and reaches Install.
                    CopyAll(diSourceSubDir,nextTargetSubDir);
                }
            }
            catch (IOException ioex)
            {
                // Pass it on, so that a folder left uncopied fails the install.
                throw;
            }
        }


        public void RemoveAll(DirectoryInfo target)
        {
            try
            {
                // A missing target is not an error, so repeating the uninstall does nothing.
                if (!Directory.Exists(target.FullName))
                {
                    return;
                }
                // Delete each file .
                foreach (FileInfo fi in target.GetFiles())
                {
                    try
                    {
                        // A failed delete is swallowed so the remaining files are still tried.
                        fi.Delete();
                    }
                    catch (Exception ex)
                    {
                        // Ignore if it fails
                    }

                }

                // Remove the files of each subdirectory using recursion.
                foreach (DirectoryInfo diTargetSubDir in target.GetDirectories())
                {
                    // Only files are deleted; the folders themselves are left in place.
                    RemoveAll(diTargetSubDir);
                }
            }
            catch (IOException ioex)
            {
                // Ignore if it fails
            }
        }
    }
}
