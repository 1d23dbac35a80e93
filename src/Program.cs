/*
 * Installs the FOKA_interface Windows service from the current working directory, which must be
 * the Jwinszoc directory. Main runs CheckAll, which enforces preconditions, stages nssm.exe and
 * the eadat files, and terminates the process on any failure. BatCreator then writes
 * fokaservice.bat, which holds the nssm commands, and InstallNssm runs it. Finally, ServiceCheck
 * verifies that the service now exists. All relative paths resolve against the working directory,
 * and DelRest removes the batch file and the foka_install folder afterwards.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;


namespace FOKA_interface_install
{
    class Program
    {
        /// <summary>
        /// Runs its checks in order and stops the process at the first failure; when foka_install
        /// is missing, it exits without calling DelRest.
        /// </summary>
        private static void CheckAll()
        {
            var directory = CurrDirectory() + @"\foka_install";
            if (!IsAdministrator())
            {
                Console.WriteLine(); Console.WriteLine("  Administrator jogok szükségesek! ");
                Console.ReadKey(); DelRest(); Exit();
            }
            if (DoesServiceExist("FOKA_interface") != null)
            {
                Console.WriteLine(); Console.WriteLine("  A FOKA_interface szolgáltatás már telepítve van! ");
                Console.ReadKey(); DelRest(); Exit();
            }
            if (!FileExists("Jwinszoc.exe"))
            {
                Console.WriteLine(); Console.WriteLine(" Nem a megfelelő könyvtárba telepít! Válassza a Jwinszoc könyvtárat! ");
                Console.ReadKey();DelRest(); Exit();
            }
            else if (!FileExists("EADATInt.ini"))
            {
                Console.WriteLine(); Console.WriteLine(" A FOKA interfész program nem alakítható szolgáltatássá, mert nem végezte el \n\r" +
                    " a FOKA interfész program telepítését!"); Console.ReadKey(); DelRest(); Exit();
            }
            // Files are staged only when nssm.exe is absent, so a rerun after a successful staging
            // skips the moves.
            if (FileExists("nssm.exe")) { } else
            {
                if (!DirectoryExists("foka_install"))
                { Console.WriteLine(); Console.WriteLine(" A foka_install könyvtár hiányzik!"); Console.ReadKey(); Exit(); }
                // For any value other than x86 or AMD64, no nssm.exe is moved, but the eadat files
                // are still moved.
                switch (ArchitectureCheck())
                {
                    case "x86":
                        MoveFiles(directory + @"\win32\nssm.exe", CurrDirectory() + @"\nssm.exe"); break;
                    case "AMD64":
                        MoveFiles(directory + @"\win64\nssm.exe", CurrDirectory() + @"\nssm.exe"); break;
                }
                EadatFilesMove();
            }

        }

        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        private static bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }
        private static bool FileExists(string path)
        {
            return File.Exists(path);
        }
        /// <summary>
        /// Reading Status throws when no service of that name exists, which becomes null, so a
        /// non-null result means the service is registered whatever its state.
        /// </summary>
        private static string ServiceCheck(string servicename)
        {
            ServiceController service = new ServiceController(servicename);
            try
            {
                var result = service.Status.ToString();
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Standard output is drained before WaitForExit so the child cannot block on a full pipe;
        /// UseShellExecute must be false for redirection to work.
        /// </summary>
        private static void InstallNssm(string batPath)
        {
            Process Nssm = new Process();
            Nssm.StartInfo.UseShellExecute = false;
            Nssm.StartInfo.RedirectStandardOutput = true;
            Nssm.StartInfo.FileName = batPath;
            Nssm.Start();
            Nssm.StandardOutput.ReadToEnd();
            Nssm.WaitForExit();

        }
        private static string CurrDirectory()
        {
            var dir = Directory.GetCurrentDirectory();
            return dir;
        }
        private static string ArchitectureCheck()
        {
            string arch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            return arch;
        }
        private static void MoveFiles(string sourceFile, string destinationFile)
        {
            File.Move(sourceFile, destinationFile);
        }
        /// <summary>
        /// File.Move throws if a same-named file already exists in the working directory, which
        /// would abort the install mid-copy.
        /// </summary>
        private static void EadatFilesMove()
        {
            var path = CurrDirectory() + @"\foka_install\eadat\";
            string[] strFiles = Directory.GetFiles(path);
            foreach (string file in strFiles)
            {
                File.Move(file, CurrDirectory() + @"\" + Path.GetFileName(file));
            }
        }
        /// <summary>
        /// Every exit path returns code 0, success or failure.
        /// </summary>
        private static void Exit()
        {
            Environment.Exit(0);
        }
        /// <summary>
        /// Behaves like ServiceCheck; CheckAll uses it to refuse reinstalling an existing service.
        /// </summary>
        private static string DoesServiceExist(string serviceName)
        {
            ServiceController ctl = new ServiceController(serviceName);

            try
            {
                string status = ctl.Status.ToString();
                return status;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// File.Delete does not throw for a missing file, but a failed folder delete ends the
        /// process at once.
        /// </summary>
        private static void DelRest()
        {
            File.Delete("fokaservice.bat");
            try
            {
                Directory.Delete("foka_install", true);
            }
            catch (Exception)
            {
                Exit();
            }
        }
        /// <summary>
        /// An existing batch file is deleted and the method recurses once, so the file is always
        /// written fresh and the append flag never adds to old content.
        /// </summary>
        private static void BatCreator()
        {
            if (!FileExists("fokaservice.bat"))
            {
                // cmd.exe reads the batch file in the OEM code page, so it is written in that one.
                StreamWriter Bat = new StreamWriter("fokaservice.bat", true, Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage));
                // Paths are quoted so a working directory containing spaces stays a single nssm
                // argument.
                var binpath = "nssm install FOKA_interface" + " \"" + CurrDirectory() + @"\EADATInt.exe" + "\"";
                var appdirectory = "nssm set FOKA_interface APPDirectory" + " \"" + CurrDirectory() + "\"";
                var type = "nssm set FOKA_interface Type SERVICE_WIN32_OWN_PROCESS";
                var start = "nssm start FOKA_interface";
                Bat.WriteLine(binpath);
                Bat.WriteLine(appdirectory);
                Bat.WriteLine(type);
                Bat.WriteLine(start);
                Bat.Flush();
                Bat.Close();
            }
            else
            {
                File.Delete("fokaservice.bat");
                BatCreator();
            }
        }
        static void Main(string[] args)
        {
            Console.Title = "FOKA_interface_install";
            CheckAll();
            BatCreator();
            InstallNssm("fokaservice.bat");
            // The service's presence, not the batch exit code, decides success; on failure, the
            // batch file and foka_install are left in place.
            if (ServiceCheck("FOKA_interface") == null)
            {
                Console.WriteLine(); Console.WriteLine();
                Console.WriteLine("  A telepítés nem volt sikeres! A szolgáltatás nem jött létre!");
                Console.ReadKey();Exit();
            }
            Console.Clear();
            Console.WriteLine(); Console.WriteLine();
            Console.WriteLine("   A telepítés sikeresen befejeződött!");
            // Cleanup happens only after the service is confirmed to exist.
            DelRest();
            Console.ReadKey();
            Exit();

        }
    }
}
