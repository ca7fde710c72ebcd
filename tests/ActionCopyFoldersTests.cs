/*
 * Tests for ActionCopyFolders run it through the host's order: Install, then Commit, on one
 * saved-state Hashtable. Each test calls Prepare for a fresh current folder and a media tree of
 * four files. It then checks the target folder whose path the action records under targetDir in
 * that state. Uninstall and dumpdata take the state that Install returned, so they must run after
 * it.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Xunit;

namespace CustomActions
{
    // One class, so that xunit never runs two tests at once: each sets the current folder.
    public class ActionCopyFoldersTests
    {
        /// <summary>
        /// xunit builds a new class instance for each test, so this action is shared only by the
        /// calls within one test.
        /// </summary>
        private ActionCopyFolders action = new ActionCopyFolders();

        // Sets a fresh current folder, where the fixed target lands on Linux, and makes a media
        // folder beside it.
        private string Prepare()
        {
            // The Guid gives every run its own folder; the media folder sits beside it rather than
            // inside, so the current folder holds only what the action creates.
            string work = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string media = work + "-Media";
            Directory.CreateDirectory(work);
            Environment.CurrentDirectory = work;
            // The tree has one file at the root, one directly in Templates, one in Templates/Sub
            // and one in Docs/Sub, so each copy and read-only rule below has a file to check.
            Directory.CreateDirectory(Path.Combine(media, "Templates", "Sub"));
            Directory.CreateDirectory(Path.Combine(media, "Docs", "Sub"));
            File.WriteAllText(Path.Combine(media, "top.txt"), "top");
            File.WriteAllText(Path.Combine(media, "Templates", "direct.txt"), "direct");
            File.WriteAllText(Path.Combine(media, "Templates", "Sub", "deep.txt"), "deep");
            File.WriteAllText(Path.Combine(media, "Docs", "Sub", "doc.txt"), "doc");
            return media;
        }

        // Runs the custom action as the installer host does.
        private Hashtable Install(string media)
        {
            // A new context each call keeps parameters from an earlier run in the same test from
            // carrying over; with null media, DEMO_SourceDir is never set.
            action.Context = new InstallContext();
            if (media != null)
            {
                action.Context.Parameters["DEMO_SourceDir"] = media;
            }
            Hashtable state = new Hashtable();
            action.Install(state);
            // Commit must follow Install on the same state, as the host does, so the returned
            // state holds whatever both steps saved.
            action.Commit(state);
            return state;
        }

        [Fact]
        public void InstallCopiesEveryFileAndMakesTemplateFilesReadOnly()
        {
            string media = Prepare();
            Hashtable state = Install(media);
            string target = (string)state["targetDir"];

            Assert.Equal(media, state["sourceDir"]);
            Assert.Equal("top", File.ReadAllText(Path.Combine(target, "top.txt")));
            Assert.Equal("direct", File.ReadAllText(Path.Combine(target, "Templates", "direct.txt")));
            Assert.Equal("deep", File.ReadAllText(Path.Combine(target, "Templates", "Sub", "deep.txt")));
            Assert.Equal("doc", File.ReadAllText(Path.Combine(target, "Docs", "Sub", "doc.txt")));
            // Only the file below Templates/Sub ends up read-only; the file directly in Templates
            // and the Docs file stay writable.
            Assert.True(new FileInfo(Path.Combine(target, "Templates", "Sub", "deep.txt")).IsReadOnly);
            Assert.False(new FileInfo(Path.Combine(target, "Templates", "direct.txt")).IsReadOnly);
            Assert.False(new FileInfo(Path.Combine(target, "Docs", "Sub", "doc.txt")).IsReadOnly);
        }

        [Fact]
        public void InstallWithoutSourceDirThrowsAndCreatesNoTarget()
        {
            Prepare();
            Assert.Throws<NullReferenceException>(() => Install(null));
            // The current folder is where the target lands on Linux, so an empty folder shows the
            // failed install made nothing there.
            Assert.Empty(Directory.GetFileSystemEntries(Environment.CurrentDirectory));
        }

        [Fact]
        public void InstallOverEarlierInstallKeepsExistingFilesAndAddsNewOnes()
        {
            string media = Prepare();
            string target = (string)Install(media)["targetDir"];
            // Changing the installed copy shows whether the second install overwrites files that
            // already exist.
            File.WriteAllText(Path.Combine(target, "top.txt"), "kept");
            File.WriteAllText(Path.Combine(media, "Templates", "new.txt"), "new");

            Install(media);

            Assert.Equal("kept", File.ReadAllText(Path.Combine(target, "top.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "Templates", "new.txt")));
        }

        [Fact]
        public void InstallFailsWhenASubfolderCannotBeCreated()
        {
            string media = Prepare();
            string target = (string)Install(media)["targetDir"];
            Directory.Delete(Path.Combine(target, "Docs"), true);
            // A plain file named Docs where the folder was makes creating that subfolder fail on
            // the next install.
            File.WriteAllText(Path.Combine(target, "Docs"), "old");

            Assert.Throws<IOException>(() => Install(media));
        }

        [Fact]
        public void UninstallRemovesInstalledFilesAndKeepsFolders()
        {
            Hashtable state = Install(Prepare());
            string target = (string)state["targetDir"];

            action.Uninstall(state);

            Assert.False(File.Exists(Path.Combine(target, "top.txt")));
            Assert.False(File.Exists(Path.Combine(target, "Docs", "Sub", "doc.txt")));
            Assert.True(Directory.Exists(Path.Combine(target, "Docs", "Sub")));
        }

        [Fact]
        public void DumpdataLogsSavedStateAndContextParameters()
        {
            string media = Prepare();
            Hashtable state = Install(media);

            action.dumpdata(state);

            string log = File.ReadAllText(Assert.Single(Directory.GetFiles(Environment.CurrentDirectory, "*.log")));
            Assert.Contains("savedState key[sourceDir]= " + media, log);
            Assert.Contains("savedState key[targetDir]= " + state["targetDir"], log);
            // The key shows in lower case because InstallContext.Parameters is a StringDictionary,
            // which stores keys lowercased.
            Assert.Contains("ContextKey [demo_sourcedir]=" + media, log);
        }
    }
}
