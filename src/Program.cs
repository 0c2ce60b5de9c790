using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.IO;
using PdfiumViewer;
using System.Drawing.Printing;
using Resources.Strings;

namespace Send2Print {
    class Program {
        #region enum Error codes

        /// <summary>
        /// Scripts must treat 1 (OK) as success, not 0, because 0 means usage was shown. The rest
        /// count up from 2 in declaration order (MissingArgument=2 … PrintFailed=10), so reordering
        /// or inserting members changes the codes that scripts see.
        /// </summary>
        public enum Err {
            Usage = 0,
            OK = 1,         // Print ok
            MissingArgument,
            FileNotFound,
            PrinterName,
            InvalidIP,
            NotImplemented,
            InvalidCopies,
            InvalidDuplex,
            InvalidColor,
            PrintFailed,
        }
        #endregion
        /// <summary>
        /// The resolver is registered in the static constructor so it is in place before the first
        /// PdfDocument.Load.
        /// </summary>
        static Program() {
            PdfiumResolver.Resolve += new PdfiumResolveEventHandler(PdfiumResolver_Resolve);    // MUST FOR PdfiumViewer
        }
        public static bool verbose = false;

        internal static int Main(string[] args) {
            for (int i = 0; i < args.Length; i++) {
                // Values are lowered as well as option names, so the file path, printer name and
                // every option value reach the later checks in lower case.
                args[i] = args[i].ToLower();
            }
            List<string> list_args = args.ToList();
            Program.verbose = (string.IsNullOrEmpty(list_args.Find(x => x.StartsWith("-verbose"))) == false);

            // Help wins over every other option and returns Usage (0).
            if ((args == null) || (args.Length == 0) || args.Contains("-help")) {
                // Show usage
                var help = new StringBuilder(StringResolver.GetString(-414875952));
                help.AppendLine();
                help.AppendLine(StringResolver.GetString(-414876122));
                help.AppendLine(StringResolver.GetString(-414876137));
                help.AppendLine(StringResolver.GetString(-414875776));
                help.AppendLine(StringResolver.GetString(-414875708));
                help.AppendLine(StringResolver.GetString(-414875787));
                help.AppendLine(StringResolver.GetString(-414876521));
                help.AppendLine(StringResolver.GetString(-414876471));
                help.AppendLine();
                help.AppendLine(StringResolver.GetString(-414876622));
                help.AppendLine(StringResolver.GetString(-414876649));
                help.AppendLine(StringResolver.GetString(-414876565));
                help.AppendLine(StringResolver.GetString(-414876596));
                help.AppendLine(StringResolver.GetString(-414876255));
                help.AppendLine(StringResolver.GetString(-414876284));
                help.AppendLine(StringResolver.GetString(-414876186));
                help.AppendLine(StringResolver.GetString(-414876219));
                help.AppendLine(StringResolver.GetString(-414876199));
                help.AppendLine(StringResolver.GetString(-414876410));
                help.AppendLine(StringResolver.GetString(-414876313));
                help.AppendLine(StringResolver.GetString(-414876345));

                Console.WriteLine(help);

                return (int)Err.Usage;
            }

            // Find returns the first argument that contains the option text anywhere, and the
            // element is the whole "name=value" string.
            var fileOption = list_args.Find(x => x.Contains(StringResolver.GetString(-414875977)));
            if (fileOption == null) {
                if (verbose) {
                    Console.WriteLine("Missing argument -file");
                }
                return (int)Err.MissingArgument;
            }

            string filename = null;
            try {
                // Split at the first '=' and take the rest: "-file=a.pdf" gives "a.pdf", and
                // "-file=a=b.pdf" gives "a=b.pdf". With no '=', indexing throws, and that is reported
                // as FileNotFound.
                filename = fileOption.Split(new char[] { '=' }, 2)[1];
            } catch (Exception e) {
                if (verbose) {
                    Console.WriteLine("Error fetching filename : " + e.Message);
                }

                return (int)Err.FileNotFound;
            }
            if (File.Exists(filename) == false) {
                if (verbose) {
                    Console.WriteLine("File not found : {0}", filename);
                }

                return (int)Err.FileNotFound;
            }

            string printer = null;
            // The printer option is tested first, so when both it and the IP option are given, IP
            // mode is never reached.
            var printerOption = list_args.Find(x => x.StartsWith("-printer"));
            if (string.IsNullOrEmpty(printerOption) == false) {
                // Printer form name
                try {
                    printer = printerOption.Split(new char[] { '=' })[1].Trim();
                } catch (Exception e) {
                    if (verbose) {
                        Console.WriteLine("Error fetching printer name : " + e.Message);
                    }
                    return (int)Err.PrinterName;
                }
            }
            else if (string.IsNullOrEmpty(list_args.Find(x => x.StartsWith(StringResolver.GetString(-414876010)))) == false) {
                // Printer by ip
                if (verbose) {
                    Console.WriteLine("Printing by IP mode, not supported, feature available with LEAD PDF render SDK, not this chant in version");
                }
                return (int)Err.NotImplemented;
            }

            // On a parse failure TryParse writes 0 into copies, but Main returns before the value
            // is used.
            int copies = 1;
            var copiesOption = list_args.Find(x => x.StartsWith("-copies"));
            if (string.IsNullOrEmpty(copiesOption) == false) {
                try {
                    if (Int32.TryParse(copiesOption.Split(new char[] { '=' })[1].Trim(), out copies) == false) {
                        if (verbose) {
                            Console.WriteLine("Invalid number of copies (expect: -copies:2|3|4)");
                        }
                        return (int)Err.InvalidCopies;
                    }
                } catch (Exception e) {
                    if (verbose) {
                        Console.WriteLine("Invalid number of copies (expect: -copies:2|3|4) : " + e.Message);
                    }
                    return (int)Err.InvalidCopies;
                }
            }

            // Default leaves the printer's own duplex setting untouched; the first value pair in
            // the list below also keeps it.
            var duplex = Duplex.Default;
            var duplexOption = list_args.Find(x => x.StartsWith("-duplex"));
            if (string.IsNullOrEmpty(duplexOption) == false) {
                var duplexValue = duplexOption.Split(new char[] { '=' }).ElementAtOrDefault(1)?.Trim();

                if (duplexValue == StringResolver.GetString(-414877115) || duplexValue == StringResolver.GetString(-414877106)) {
                    // printer settings are kept
                }
                else if (duplexValue == StringResolver.GetString(-414877092) || duplexValue == StringResolver.GetString(-414876764)) {
                    duplex = Duplex.Simplex;
                }
                else if (duplexValue == StringResolver.GetString(-414876758) || duplexValue == StringResolver.GetString(-414876750)) {
                    duplex = Duplex.Vertical;
                }
                else if (duplexValue == StringResolver.GetString(-414876799) || duplexValue == StringResolver.GetString(-414876791)) {
                    duplex = Duplex.Horizontal;
                }
                else {
                    if (verbose) {
                        Console.WriteLine("Invalid duplex option (expect -duplexmode = simplex | vertical | horizontal) ; not :{0}", duplexValue);
                    }
                    return (int)Err.InvalidDuplex;
                }
            }

            // Null means the printer's colour default is kept, because PrintPDF applies Color only
            // when a value is given.
            bool? isColor = null;
            string colorValue = string.Empty;
            var colorOption = list_args.Find(x => x.StartsWith("-color"));
            if (string.IsNullOrEmpty(colorOption) == false) {
                try {
                    colorValue = colorOption.Split(new char[] { '=' })[1].Trim();
                    if (colorValue == "color" || colorValue == "-true" || colorValue == "true") {
                        isColor = true;
                    }
                    else if (colorValue == "bw" || colorValue == "black" || colorValue == "false") {
                        isColor = false;
                    }
                    else {
                        if (verbose) {
                            Console.WriteLine("Invalid -color option (expect -duplexmode = on | off | color | black | bw | true | false) => {0}", colorValue);
                        }
                        return (int)Err.InvalidColor;
                    }
                } catch (Exception e) {
                    if (verbose) {
                        Console.WriteLine("Invalid -color option (expect: on | off | color | black | bw) : " + e.Message);
                    }
                    return (int)Err.InvalidColor;
                }
            }

            if (verbose) {
                Console.Write(
                    "  SendPDF2Printer filename={0} printer name={1} copies={2} duplex={3} color={4}",
                    filename, printer ?? StringResolver.GetString(-414877513), copies, duplex.ToString(), (isColor.HasValue ? colorValue : StringResolver.GetString(-414877106))
                );
            }

            // paperName is passed as null, so no paper-size lookup happens.
            if (PrintPDF(printer, filename, null, copies, isColor, duplex)) {
                if (verbose) {
                    Console.WriteLine(" OK!");
                }

                return (int)Err.OK;
            }

            if (verbose) {
                Console.WriteLine(" TOFIX ?");
            }

            return (int)Err.PrintFailed;
        }

        /// <summary>
        /// Print PDF document to given printer
        /// </summary>
        /// <param name="filename">name of the PDF file</param>
        /// <param name="printer">name of the printer</param>
        /// <param name="paperName">name of the paper defined in the printer</param>
        /// <param name="copies">number of printing of the file</param>
        /// <param name="isColor">print in color or in black </param>
        /// <param name="duplex">can print one side only or two side of the page</param>
        public static bool PrintPDF(
            string printer,
            string filename,
            string paperName = null,
            int copies = 1,
            bool? isColor = null,
            Duplex duplex = Duplex.Default) {
            try {
                // Copies is cast to short here. With no printer name given, PrinterSettings keeps
                // the system default printer.
                var printerSetting = new System.Drawing.Printing.PrinterSettings {
                    Copies = (short)copies,
                    Duplex = duplex
                };
                if (string.IsNullOrEmpty(printer) == false) {
                    printerSetting.PrinterName = printer;
                }

                // PageSettings is built from printerSetting, so PrinterName must already be set
                // above; otherwise the page defaults come from a different printer.
                var pageSettings = new PageSettings(printerSetting) {
                    Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0)
                };
                if (isColor.HasValue) {
                    pageSettings.Color = isColor.Value;
                }

                if (string.IsNullOrEmpty(paperName) == false) {
                    // The paper name must match exactly, and the first match wins. With no match,
                    // the printer's default paper stays.
                    foreach (System.Drawing.Printing.PaperSize pageSize in printerSetting.PaperSizes) {
                        if (pageSize.PaperName == paperName) {
                            pageSettings.PaperSize = pageSize;
                            break;
                        }
                    }
                }
                using (PdfDocument document = PdfDocument.Load(filename))
                {
                    using (PrintDocument printDocument = document.CreatePrintDocument())
                    {
                        printDocument.PrinterSettings = printerSetting;
                        printDocument.DefaultPageSettings = pageSettings;

                        // StandardPrintController prints without the progress dialog of the
                        // default controller, which suits console use.
                        printDocument.PrintController = new StandardPrintController();
                        // DocumentName is the name shown for the job in the print queue.
                        printDocument.DocumentName = Path.GetFileName(filename);
                        printDocument.Print();
                    }
                }

                // True only means Print() returned without throwing. It does not confirm that
                // paper came out.
                return true;

            } catch (Exception e) {
                if (verbose) {
                    Console.WriteLine("Printing failed : " + e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Print Raw file to an IP Printer
        /// </summary>
        public static bool SendFile2IP(string filename, string ipAddress) {
            try {
                using (var socket = new Socket(SocketType.Stream, ProtocolType.Tcp)) {
                    var address = new IPEndPoint(IPAddress.Parse(ipAddress), 9100);
                    socket.Connect(address);
                    // The whole file is read into memory and sent unchanged.
                    socket.Send(File.ReadAllBytes(filename));
                    socket.Close();
                }

                return true;
            } catch (Exception e) {
                if (verbose) {
                    Console.WriteLine("Printing by IP failed : " + e.Message);
                }
                return false;
            }
        }

        private static void PdfiumResolver_Resolve(object sender, PdfiumResolveEventArgs e) {
            // A zero handle means PdfiumViewer.dll is not loaded. PdfiumFileName is then left
            // unset and the library's own lookup applies.
            var moduleHandle = NativeMethods.GetModuleHandle("PdfiumViewer.dll");
            if (moduleHandle == IntPtr.Zero) {
                return;
            }

            var fileName = new StringBuilder(1000);
            // A return of 0 means the call failed, so no path is handed back.
            if (NativeMethods.GetModuleFileName(moduleHandle, fileName, 1000) == 0) {
                return;
            }

            // The path handed back is the full path of the loaded PdfiumViewer.dll module.
            e.PdfiumFileName = fileName.ToString();
        }
    }
}
