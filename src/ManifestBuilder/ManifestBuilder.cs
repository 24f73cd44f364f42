/*
 * Writes a Win32 application manifest for an executable, taking three arguments: the executable
 * path, the output manifest path and the requested execution level. The executable's file name and
 * file version become the manifest's assembly identity, and the rest of the XML is fixed text. The
 * process exits with code 0 once the file is written and with 1 otherwise.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ManifestGenerator
{
	class ManifestBuilder
	{
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				// Any other argument count skips all work and falls through to exit code 1.
				if (args.Length == 3)
				{
					//get the full executable name
					string fullName = System.IO.Path.GetFullPath(args[0]);
					// The absolute path is converted to a Uri and read back as a local file path.
					fullName = new System.Uri(fullName).LocalPath;

					// Get the executable filename
					FileInfo fi = new FileInfo(fullName);

					// Get the executable's file version
					FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(fullName);
					// The version string from the file's version resource becomes the manifest's
					// assemblyIdentity version.
					String manifestVersionString = fvi.FileVersion;

					// Setup the manifest
					String manifest = "";
					manifest += "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n";
					manifest += "<assembly xmlns=\"urn:schemas-microsoft-com:asm.v1\" manifestVersion=\"1.0\">\n";
					manifest += "  <assemblyIdentity version=\"" + manifestVersionString + "\" processorArchitecture=\"x86\" name=\"" + fi.Name + "\" type=\"win32\"/>\n";
					manifest += "  <trustInfo xmlns=\"urn:schemas-microsoft-com:asm.v3\">\n";
					manifest += "    <security>\n";
					manifest += "      <requestedPrivileges>\n";
					// The third argument is inserted verbatim as the execution level attribute.
					manifest += "        <requestedExecutionLevel level=\"" + args[2] + "\" uiAccess=\"false\"/>\n";
					manifest += "      </requestedPrivileges>\n";
					manifest += "    </security>\n";
					manifest += "  </trustInfo>\n";
					manifest += "  <compatibility xmlns=\"urn:schemas-microsoft-com:compatibility.v1\">\n";
					manifest += "    <application>\n";
					manifest += "      <supportedOS Id=\"{35138b9a-5d96-4fbd-8e2d-a2440225f93a}\"/>\n";
					manifest += "    </application>\n";
					manifest += "  </compatibility>\n";
					manifest += "  <dependency>\n";
					manifest += "    <dependentAssembly>\n";
					manifest += "      <assemblyIdentity type=\"win32\" name=\"Microsoft.Windows.Common-Controls\" version=\"6.0.0.0\" processorArchitecture=\"*\" publicKeyToken=\"6595b64144ccf1df\" language=\"*\"/>\n";
					manifest += "    </dependentAssembly>\n";
					manifest += "  </dependency>\n";
					manifest += "</assembly>";

					// Create a new file
					StreamWriter fileWriter = new StreamWriter(args[1], false, Encoding.UTF8);
					fileWriter.Write(manifest);
					fileWriter.Close();
					// Exiting here ends the process before the fallback exit below is reached.
					Environment.Exit(0);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("ERROR:\n" + ex.ToString());
			}
			// Reached after a caught exception or a wrong argument count, so callers see a nonzero
			// exit code.
			Environment.Exit(1);
		}
	}
}
