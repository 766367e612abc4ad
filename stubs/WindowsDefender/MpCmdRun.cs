// Stand-in for Windows Defender's command line scanner MpCmdRun.exe, which Windows alone has. It takes the
// arguments 004_misaLin passes (-Scan -ScanType 3 -File <file> -DisableRemediation) and hands the file on
// to Debian's ClamAV scanner (clamscan, package clamav). Exit code as MpCmdRun's: 0 no threat, 2 threat
// found, else an error. Signatures: eicar.ndb beside this exe when present (the tests' EICAR pattern),
// otherwise ClamAV's own database (freshclam).
using System;
using System.Diagnostics;
using System.IO;

static class MpCmdRun
{
    static int Main(string[] args)
    {
        int i = Array.FindIndex(args, a => a.Equals("-File", StringComparison.OrdinalIgnoreCase));
        if (Array.FindIndex(args, a => a.Equals("-Scan", StringComparison.OrdinalIgnoreCase)) < 0 || i < 0 || i + 1 >= args.Length)
        {
            Console.Error.WriteLine("Usage: MpCmdRun -Scan -ScanType 3 -File <path> [-DisableRemediation]");
            return 1;
        }
        string db = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "eicar.ndb");
        var scan = Process.Start(new ProcessStartInfo("clamscan",
            "--no-summary " + (File.Exists(db) ? "-d \"" + db + "\" " : "") + "\"" + args[i + 1] + "\"") { UseShellExecute = false });
        scan.WaitForExit();
        Console.WriteLine(scan.ExitCode == 0 ? "Scan finished. Found no threats." : scan.ExitCode == 1 ? "Scan finished. Threat found." : "Scan failed.");
        return scan.ExitCode == 1 ? 2 : scan.ExitCode;
    }
}
