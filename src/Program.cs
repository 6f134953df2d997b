using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using System.Windows.Forms;

namespace DrasaTia
{
    /// <summary>
    /// Registers the camera tool with the simulator and writes an uninstall batch that deletes
    /// add-on.xml and then removes its folder; rmdir without /s only works once the folder is
    /// empty.
    /// </summary>
    class Program
    {
        /// <summary>
        /// #PATH# is replaced with the full path of LorvotoCam.exe, escaped for XML text.
        /// </summary>
        static string xmlTemplate = "<SimBase.Document>\r\n\t<AddOn.Name>Lorvoto Cockpit Camera</AddOn.Name>\r\n\t<AddOn.Description>Virtual Cockpit camera presets</AddOn.Description>\r\n\t<AddOn.Component>\r\n\t\t<Category>EXE</Category>\r\n\t\t<Path>#PATH#</Path>\r\n\t</AddOn.Component>\r\n</SimBase.Document>\r\n";
        static readonly string addonName = "Lorvoto Cockpit Camera";

        [STAThread]
        static void Main(string[] args)
        {
            // The batch file and the registered exe path are both based on the folder holding the
            // setup executable, so LorvotoCam.exe must sit beside it.
            string selfPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string appPath = Path.Combine(selfPath, "LorvotoCam.exe");
            string addonPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Prepar3D v4 Add-ons");

            bool pathError = false;
            //Display error dialog and ask for path if not found
            if (!Directory.Exists(addonPath))
            {
                MessageBox.Show("Couldn't find the Prepar3D addon directory ('Prepar3D v4 Add-ons' is usually located inside the user documents folder).\r\n\r\nMake sure Prepar3D is installed or select the path manually in the next dialog.", "P3D add-on path not found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                FolderBrowserDialog fbd = new FolderBrowserDialog();
                // Cancelling the dialog, or choosing a folder that no longer exists, leaves
                // pathError set and skips all file writes.
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    if (Directory.Exists(fbd.SelectedPath))
                    {
                        addonPath = fbd.SelectedPath;
                        pathError = false;
                    }
                    else
                    {
                        pathError = true;
                    }
                }
                else
                {
                    pathError = true;
                }
            }

            if (!pathError)
            {
                //Create fergocam dir and the add-on.xml file to register it inside P3D
                string lorvotoCamPath = Path.Combine(addonPath, addonName);
                // The add-on gets its own subfolder inside the add-on directory.
                if (!Directory.Exists(lorvotoCamPath))
                {
                    Directory.CreateDirectory(lorvotoCamPath);
                }
                // Overwrites any existing add-on.xml, so running setup again re-registers the
                // add-on with the current exe location.
                File.WriteAllText(Path.Combine(lorvotoCamPath, "add-on.xml"), xmlTemplate.Replace("#PATH#", SecurityElement.Escape(appPath)));

                //Create batch file to remove LorvotoCam from Prepar3d folder when the app is uninstalled
                //cmd reads a batch file in the console (OEM) code page, so it is written in that code page
                File.WriteAllText(Path.Combine(selfPath, "add-on.bat"), $"del \"{Path.Combine(lorvotoCamPath, "add-on.xml")}\"\r\nrmdir \"{lorvotoCamPath}\"", Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage));
            }
            else
            {
                //Display an error if the add-on directory was not found and no custom path is specified
                MessageBox.Show("Error installing the Lorvoto Cockpit Camera to the P3D add-on folder. It will not be automaticcally loaded by Prepar3D.\r\n\r\nMake sure Prepar3D is properly installed and the add-on path is valid.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
