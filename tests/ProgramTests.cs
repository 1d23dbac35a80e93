/*
 * Integration tests that run the built installer under mono against throwaway folders and check
 * its console messages and what it leaves on disk. Layout builds each folder with empty program
 * files and two copies of the nssm stub, and Scm names the service manager folder beside it. Run
 * points SCM_DIR at that folder and puts the stubs first on PATH, so the installer's service
 * commands write there and the tests read the results back as plain files.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace FOKA_interface_install.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Four folders up from the test build output is taken as the repository root, which holds
        /// both stubs and src.
        /// </summary>
        static readonly string Repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        static readonly string Stubs = Path.Combine(Repo, "stubs");

        // A fresh folder laid out as the README says, with a service manager folder of its own.
        static string Layout(string name = "jwinszoc")
        {
            // A fresh GUID parent gives every layout its own sibling scm folder, while the folder
            // itself keeps the chosen name.
            var dir = Path.Combine(Path.GetTempPath(), "foka-" + Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.Combine(dir, "foka_install", "eadat"));
            foreach (var file in new[] { "Jwinszoc.exe", "EADATInt.ini", "EADATInt.exe" })
                File.WriteAllText(Path.Combine(dir, file), "");
            foreach (var arch in new[] { "win32", "win64" })
            {
                var nssm = Path.Combine(dir, "foka_install", arch, "nssm.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(nssm));
                File.Copy(Path.Combine(Stubs, "nssm.exe"), nssm);
                // The marker line makes the two copies differ, so a test can tell which one the
                // installer copied up.
                File.AppendAllText(nssm, "# " + arch + "\n");
            }
            return dir;
        }

        static string Scm(string dir) => Path.Combine(Path.GetDirectoryName(dir), "scm");

        static string Run(string dir, string arch = "AMD64")
        {
            var start = new ProcessStartInfo("mono", Path.Combine(Repo, "src/bin/Debug/net48/FOKA_interface_install.exe"))
            {
                WorkingDirectory = dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            start.Environment["MONO_IOMAP"] = "all";
            start.Environment["PROCESSOR_ARCHITECTURE"] = arch;
            // The colon separator assumes a Unix host; the stubs come first so their nssm is found
            // before any other.
            start.Environment["PATH"] = Stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            start.Environment["SCM_DIR"] = Scm(dir);
            start.Environment["LC_ALL"] = "C.UTF-8";
            using var process = Process.Start(start);
            // With input closed, any prompt the program reads gets end of stream instead of
            // waiting for a keypress.
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        /// <summary>
        /// Stub files end in a newline, so for example "Running\n" compares as "Running".
        /// </summary>
        static string Read(string path) => File.ReadAllText(path).TrimEnd('\n');

        [Fact]
        public void RefusesOutsideAnInstalledJwinszocFolder()
        {
            var noJwinszoc = Layout();
            File.Delete(Path.Combine(noJwinszoc, "Jwinszoc.exe"));
            // Written beforehand to check that a refusal also deletes this file.
            File.WriteAllText(Path.Combine(noJwinszoc, "fokaservice.bat"), "");
            Assert.Contains(" Nem a megfelelő könyvtárba telepít! Válassza a Jwinszoc könyvtárat! ", Run(noJwinszoc));
            Assert.False(Directory.Exists(Path.Combine(noJwinszoc, "foka_install")));
            Assert.False(File.Exists(Path.Combine(noJwinszoc, "fokaservice.bat")));

            var noIni = Layout();
            File.Delete(Path.Combine(noIni, "EADATInt.ini"));
            Assert.Contains(" a FOKA interfész program telepítését!", Run(noIni));
            Assert.False(Directory.Exists(Path.Combine(noIni, "foka_install")));
            Assert.False(File.Exists(Path.Combine(noIni, "fokaservice.bat")));

            var noFokaInstall = Layout();
            Directory.Delete(Path.Combine(noFokaInstall, "foka_install"), true);
            Assert.Contains(" A foka_install könyvtár hiányzik!", Run(noFokaInstall));
            Assert.False(File.Exists(Path.Combine(noFokaInstall, "fokaservice.bat")));
        }

        [Fact]
        public void InstallsTheServiceOnce()
        {
            // A name with a space and an accented letter checks that paths are passed through
            // intact.
            var dir = Layout("jwinszoc könyvtár");
            File.WriteAllText(Path.Combine(dir, "foka_install", "eadat", "EADAT.ini"), "eadat");
            File.WriteAllText(Path.Combine(dir, "foka_install", "eadat", "tabla.dat"), "tabla");
            Assert.Contains("A telepítés sikeresen befejeződött!", Run(dir));
            Assert.False(File.Exists(Path.Combine(dir, "fokaservice.bat")));
            Assert.False(Directory.Exists(Path.Combine(dir, "foka_install")));
            Assert.True(File.Exists(Path.Combine(dir, "nssm.exe")));
            Assert.Equal("eadat", Read(Path.Combine(dir, "EADAT.ini")));
            Assert.Equal("tabla", Read(Path.Combine(dir, "tabla.dat")));
            var service = Path.Combine(Scm(dir), "FOKA_interface");
            Assert.Equal("Running", Read(Path.Combine(service, "Status")));
            // The stub records the path the installer builds, joined with a Windows backslash.
            Assert.Equal(dir + @"\EADATInt.exe", Read(Path.Combine(service, "Application")));
            Assert.Equal(dir, Read(Path.Combine(service, "APPDirectory")));

            // Running again on the now-installed folder must stop at the already-installed check.
            Assert.Contains(" A FOKA_interface szolgáltatás már telepítve van! ", Run(dir));
        }

        [Fact]
        public void TakesTheNssmOfTheProcessor()
        {
            var x86 = Layout();
            Assert.Contains("A telepítés sikeresen befejeződött!", Run(x86, "x86"));
            Assert.EndsWith("# win32", Read(Path.Combine(x86, "nssm.exe")));

            var unknown = Layout();
            // ARM64 is neither processor kind tested above, so no nssm is copied, the service is
            // not created, and the setup files stay behind.
            Assert.Contains("A telepítés nem volt sikeres! A szolgáltatás nem jött létre!", Run(unknown, "ARM64"));
            Assert.False(File.Exists(Path.Combine(unknown, "nssm.exe")));
            Assert.True(Directory.Exists(Path.Combine(unknown, "foka_install")));
            Assert.True(File.Exists(Path.Combine(unknown, "fokaservice.bat")));

            // With an nssm.exe already in the folder, the same unknown processor then installs
            // successfully.
            File.Copy(Path.Combine(Stubs, "nssm.exe"), Path.Combine(unknown, "nssm.exe"));
            Assert.Contains("A telepítés sikeresen befejeződött!", Run(unknown, "ARM64"));
        }
    }
}
