/*
 * Prepares an incoming file for further use and returns the path of the file that should be used
 * from then on. The file is first renamed so that spaces in its name become underscores. It is
 * then routed by extension: HTML gets its links rewritten, legacy .doc/.ppt/.xls files are
 * converted by an external tool, .docm has its macros stripped, and PDFs go through ocrmypdf. Most
 * of these steps are switched on by static flags on Form1; when a step is off, the original path
 * comes back. Conversions append notes to the shared text in email.fehler. CompareFiles is a
 * separate helper that checks whether two files have the same text.
 */
using DocumentFormat.OpenXml.Packaging;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Text;
using System.Windows.Forms;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using HtmlAgilityPack;
using System.Net.Sockets;

namespace misaLin
{
    static class checkFiles
    {
        /// <summary>
        /// Returns an empty string when the file does not exist or when any step throws. Otherwise
        /// it returns the path of the processed file, or the input path if the file needed no
        /// processing.
        /// </summary>
        public static string check(string fileName)
        {
            Console.WriteLine("Überprüfe " + fileName + " ");

            FileInfo fileInfo;

            try
            {
                fileInfo = new FileInfo(fileName);

                if (fileInfo.Exists)
                {
                    if (fileInfo.Name.Trim().Contains(' '))
                    {
                        string newname = fileInfo.Name.Trim().Replace(' ', '_');
                        // MoveTo repoints fileInfo at the renamed file, so the branches below work
                        // on the new name. For example, "my file.doc" becomes "my_file.doc".
                        // MoveTo throws if a file with the new name already exists, which ends in
                        // the catch and an empty result.
                        fileInfo.MoveTo(fileInfo.DirectoryName + "/" + newname);
                    }
                    // These tests run on the original fileName string, which still has the same
                    // extension because only spaces were replaced. The tests are case-sensitive,
                    // so ".HTML" or ".Doc" reach the final else. ".docm" and ".docx" do not end
                    // with ".doc", so they do not take the legacy branch.
                    if (fileName.EndsWith(".html"))
                    {
                        return mailContent.removeLinks(fileInfo);
                    }
                    else if (fileName.EndsWith(".doc") || fileName.EndsWith(".ppt") || fileName.EndsWith(".xls"))
                    {
                        return convert.convertFile(fileInfo);
                    }
                    else if (fileName.EndsWith(".docm"))
                    {
                        return convert.DOCMtoDOCX(fileInfo);
                    }
                    else if (fileName.EndsWith(".pdf"))
                    {
                        return convert.ocrmypdf(fileInfo);
                    }
                    else
                    {
                        // Other extensions pass through unchanged.
                        return fileInfo.FullName;
                    }
                }
                else
                {
                    return "";
                }
            }
            catch (Exception cr)
            {
                MessageBox.Show("email 1001 " + cr.ToString());
                return "";
            }
        }
        /// <summary>
        /// Reads both files in full as text and compares them ordinally. A read error shows a
        /// message and returns false, so false can mean either different contents or an unreadable
        /// file.
        /// </summary>
        public static bool CompareFiles(string filePath1, string filePath2)
        {
            try
            {
                // Dateien als Text lesen
                string content1 = File.ReadAllText(filePath1);
                string content2 = File.ReadAllText(filePath2);

                // Direkter Vergleich
                return string.Equals(content1, content2);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Vergleich: " + ex.Message);
                return false;
            }
        }
        static class mailContent
        {
            /// <summary>
            /// Rewrites the file only if it exists; otherwise it returns the full path without
            /// touching anything.
            /// </summary>
            public static string removeLinks(string filename)
            {
                FileInfo fi = new FileInfo(filename);

                if (fi.Exists)
                {
                    return removeLinks(fi);
                }
                return fi.FullName;

            }
            /// <summary>
            /// Does nothing unless Form1.links is set. When it is set, it rewrites anchors and link
            /// elements, saves the result beside the input, and returns the new path. Any failure
            /// outside the per-node handlers falls back to the input path.
            /// </summary>
            public static string removeLinks(FileInfo fi)
            {

                if (Form1.links)
                {
                    try
                    {
                        if (!fi.Exists)
                            return fi.FullName;

                        // HTML-Datei laden
                        HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                        doc.Load(fi.FullName, Encoding.UTF8);

                        // Alle Nodes für Links finden
                        HtmlNodeCollection links = doc.DocumentNode.SelectNodes("//a[@href]");
                        if (links != null)
                        {
                            foreach (HtmlNode link in links)
                            {
                                try
                                {
                                    // The test is on the whole outer markup, so an anchor is left
                                    // untouched whenever the text "mailto:" appears anywhere in
                                    // it.
                                    if (link.OuterHtml.Contains("mailto:"))
                                    {
                                        continue;
                                    }
                                    string innerHtml = "";

                                    // Only the last non-blank child survives as the new anchor
                                    // content. For example, in <a href="x"><b>A</b> text</a> the
                                    // children are <b>A</b> and " text", so the new anchor holds
                                    // just "text".
                                    foreach (HtmlNode child in link.ChildNodes)
                                    {
                                        if (child.OuterHtml.Trim().Length > 0)
                                        {
                                            Console.WriteLine("Child: " + child.OuterHtml.Trim());
                                            innerHtml = child.OuterHtml.Trim();
                                        }
                                    }
                                    Console.WriteLine(link.OuterHtml);
                                    HtmlAttribute attribute = link.Attributes["href"];
                                    string newNodeHtml = "<a href=\"" + email.webserver + "/link?link=" + Uri.EscapeDataString(attribute.DeEntitizeValue) + "\">" + innerHtml + "</a>";

                                    Console.WriteLine(newNodeHtml);

                                    // Each anchor has its own try, so one bad node shows a message
                                    // and the loop continues with the rest.
                                    link.ParentNode.ReplaceChild(HtmlNode.CreateNode(newNodeHtml), link);
                                }
                                catch (Exception ex) { MessageBox.Show("Fehler beim auslesen der a-Nodes: " + ex.Message); }
                            }
                        }
                        // Link elements with an href are replaced by the visible text " [href]"
                        // placed where the element stood.
                        links = doc.DocumentNode.SelectNodes("//link[@href]");
                        if (links != null)
                        {
                            foreach (HtmlNode link in links)
                            {
                                try
                                {
                                    foreach (HtmlNode child in link.ChildNodes)
                                    {
                                        if (child.OuterHtml.Trim().Length > 0)
                                        {
                                            Console.WriteLine("Child: " + child.OuterHtml.Trim());
                                            // Children are moved in front of the element so they
                                            // survive the Remove below.
                                            link.ParentNode.InsertBefore(child, link);
                                        }
                                    }
                                    Console.WriteLine(link.OuterHtml);
                                    HtmlAttribute attribute = link.Attributes["href"];
                                    // The href is HTML-encoded so it renders as plain text. For
                                    // example, "a.css?x=1&y=2" appears as " [a.css?x=1&amp;y=2]".
                                    string newNodeHtml2 = " [" + HtmlAgilityPack.HtmlDocument.HtmlEncode(attribute.DeEntitizeValue) + "]";
                                    Console.WriteLine(newNodeHtml2);

                                    HtmlNode newNode = HtmlNode.CreateNode(newNodeHtml2);

                                    link.ParentNode.InsertAfter(newNode, link);
                                    link.Remove();
                                }
                                catch (Exception ex) { MessageBox.Show("Fehler beim auslesen der Link-Nodes: " + ex.Message); }
                            }
                        }
                        // Änderungen speichern
                        string newfile = fi.FullName.Replace(fi.Name, fi.Name.Replace(".html", "") + "_checked.html");
                        Console.WriteLine(newfile);

                        doc.Save(newfile, Encoding.UTF8);
                        return newfile;

                    }
                    catch (Exception ex) { MessageBox.Show("Schwerer Fehler beim linksEntfernen aus der Datei " + fi.FullName + "; Fehler: " + ex.Message); }
                }

                return fi.FullName;


            }
        }
        static class convert
        {
            /// <summary>
            /// Does nothing unless Form1.convert is set. LibreOffice takes precedence over b2x when
            /// both flags are set, and with neither set the path is returned unchanged.
            /// </summary>
            public static string convertFile(FileInfo file)
            {
                if (!Form1.convert)
                {
                    return file.FullName;
                }
                else if (Form1.libreoffice)
                {

                    return checkFiles.convert.lowriter("cmd", file);


                }
                else if (Form1.b2x)
                {
                    return checkFiles.convert.b2x(file);
                }
                else
                    return file.FullName;
            }
            /// <summary>
            /// Writes "name_a.pdf" next to the input. Without OCR, --skip-text and a zero Tesseract
            /// timeout keep existing text and run no recognition; with OCR, --redo-ocr replaces the
            /// text layer. The new path is returned only if the output file exists after the run,
            /// so a failed ocrmypdf call yields the input path.
            /// </summary>
            public static string ocrmypdf(FileInfo file)
            {

                if (Form1.pdfa)
                {
                    FileInfo fileInfo = new FileInfo(file.FullName.Replace(file.Extension, "_a" + file.Extension));
                    string ocrmypdfArgs = Form1.ocrmypdfArgs;
                    if (!Form1.pdfOCR)
                        ocrmypdfArgs += " --tesseract-timeout=0 --skip-text ";
                    else
                        ocrmypdfArgs += " --redo-ocr ";

                    // Runs through cmd /c, so ocrmypdf is found on the PATH. The call blocks until
                    // the tool exits.
                    checkFiles.convert.runCommand("cmd", "/c ocrmypdf " + ocrmypdfArgs + "\"" + file.FullName + "\" \"" + file.FullName.Replace(file.Extension, "_a" + file.Extension) + "\"");
                    if (fileInfo.Exists)
                        return fileInfo.FullName;
                    else
                        return file.FullName;
                }
                else
                    return file.FullName;
            }
            /// <summary>
            /// No output directory is passed, so LibreOffice writes the converted file into the
            /// current directory, which the child process inherits. The File.Move then brings the
            /// file back beside the input. For example, "C:\mail\a.xls" produces "a.xlsx" in the
            /// current directory, which is moved to "C:\mail\a.xlsx".
            /// </summary>
            public static string lowriter(string commandLine, FileInfo inputFile)
            {
                string outputFile = inputFile.FullName;
                if (inputFile.FullName.EndsWith(".ppt"))
                {
                    checkFiles.convert.runCommand(commandLine, "/c lowriter --convert-to pptx \"" + inputFile.FullName + "\"");
                    email.fehler += "Die Datei " + inputFile.Name + " wurde von .ppt zu .pptx umgewandelt\r\n";
                    // File.Move throws if the conversion produced no file or if the target already
                    // exists. Nothing here catches that, so check's catch returns an empty string.
                    File.Move(Path.Combine(Environment.CurrentDirectory, Path.ChangeExtension(inputFile.Name, ".pptx")), Path.ChangeExtension(inputFile.FullName, ".pptx"));
                    return Path.ChangeExtension(inputFile.FullName, ".pptx");
                }
                else if (inputFile.FullName.EndsWith(".xls"))
                {
                    checkFiles.convert.runCommand(commandLine, "/c lowriter --convert-to xlsx \"" + inputFile.FullName + "\"");
                    email.fehler += "Die Datei " + inputFile.Name + " wurde von .xls zu .xlsx umgewandelt\r\n";
                    File.Move(Path.Combine(Environment.CurrentDirectory, Path.ChangeExtension(inputFile.Name, ".xlsx")), Path.ChangeExtension(inputFile.FullName, ".xlsx"));

                    return Path.ChangeExtension(inputFile.FullName, ".xlsx");
                }
                else if (inputFile.FullName.EndsWith(".doc"))
                {
                    checkFiles.convert.runCommand(commandLine, "/c lowriter --convert-to docx \"" + inputFile.FullName + "\"");
                    email.fehler += "Die Datei " + inputFile.Name + " wurde von .doc zu .docx umgewandelt\r\n";
                    File.Move(Path.Combine(Environment.CurrentDirectory, Path.ChangeExtension(inputFile.Name, ".docx")), Path.ChangeExtension(inputFile.FullName, ".docx"));

                    return Path.ChangeExtension(inputFile.FullName, ".docx");
                }
                else
                {
                    MessageBox.Show("Cant convert this file: Wrong extension");
                    return "";
                }
            }

            /// <summary>
            /// Runs the matching converter from Form1.b2xpath with "-v 4" and returns the expected
            /// sibling path with the new extension. It does not check that the file was actually
            /// produced.
            /// </summary>
            public static string b2x(FileInfo inputFile)
            {
                string outputFile = inputFile.FullName;
                if (inputFile.FullName.EndsWith(".ppt"))
                {
                    checkFiles.convert.runCommand(Path.Join(Form1.b2xpath, "ppt2x.exe"), "\"" + inputFile.FullName + "\" -v 4");
                    email.fehler += "Die Datei " + inputFile.Name + " wurde von .ppt zu .pptx umgewandelt\r\n";
                    return Path.ChangeExtension(inputFile.FullName, ".pptx");
                }
                else if (inputFile.FullName.EndsWith(".xls"))
                {
                    checkFiles.convert.runCommand(Path.Join(Form1.b2xpath, "xls2x.exe"), "\"" + inputFile.FullName + "\" -v 4");
                    email.fehler += "Die Datei " + inputFile.Name + " wurde von .xls zu .xlsx umgewandelt\r\n";
                    return Path.ChangeExtension(inputFile.FullName, ".xlsx");
                }
                else if (inputFile.FullName.EndsWith(".doc"))
                {
                    checkFiles.convert.runCommand(Path.Join(Form1.b2xpath, "doc2x.exe"), "\"" + inputFile.FullName + "\" -v 4");
                    email.fehler += "Die Datei " + inputFile.Name + " wurde von .doc zu .docx umgewandelt\r\n";
                    return Path.ChangeExtension(inputFile.FullName, ".docx");
                }
                else
                {
                    MessageBox.Show("Cant convert this file: Wrong extension");
                    return "";
                }
            }
            /// <summary>
            /// Blocks until the started process exits and ignores its exit code. Start failures
            /// only show a message, so callers carry on as if the command had run.
            /// </summary>
            private static void runCommand(string path, string command)
            {
                ProcessStartInfo start = new ProcessStartInfo();
                start.CreateNoWindow = false;
                start.UseShellExecute = false;
                start.FileName = path;
                start.WindowStyle = ProcessWindowStyle.Hidden;
                start.Arguments = command;
                try
                {
                    using (Process process = Process.Start(start))
                    {
                        process.WaitForExit();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error while running the command: " + ex.Message);
                }
            }
            /// <summary>
            /// Edits the .docm in place: the VBA project part is deleted when present, the package
            /// type is changed to a plain document, and the file is saved. The file is then renamed
            /// to .docx, for example "r.docm" becomes "r.docx". Any failure shows the exception and
            /// returns an empty string.
            /// </summary>
            public static string DOCMtoDOCX(FileInfo fileName)
            {
                try
                {
                    bool documentTypeChanged = false;
                    using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(fileName.FullName, true))
                    {
                        MainDocumentPart mainPart = wordDoc.MainDocumentPart;
                        VbaProjectPart vbaPart = mainPart.VbaProjectPart;
                        if (vbaPart != null)
                        {
                            mainPart.DeletePart(vbaPart);
                            documentTypeChanged = true;
                        }
                        email.fehler += "Die Datei " + fileName.Name + " wurde zu einer .docx Datei umgewandelt";
                        // Switches the main part's content type from macro-enabled to plain
                        // document so the package matches the .docx extension it is about to get.
                        wordDoc.ChangeDocumentType(DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
                        wordDoc.Save();
                    }

                    string outputFileName = Path.ChangeExtension(fileName.FullName, ".docx");

                    // File.Move without overwrite throws when the target exists, so an existing
                    // .docx of the same name is deleted first and replaced.
                    if (File.Exists(outputFileName))
                    {
                        File.Delete(outputFileName);
                    }

                    File.Move(fileName.FullName, outputFileName);
                    return outputFileName;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error while converting docm to docx file: " + ex.ToString());
                    return "";
                }
            }
        }
    }

}
