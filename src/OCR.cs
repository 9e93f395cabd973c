/*
 * Renames and moves scanned documents. Each file in the source folder is read with Tesseract, a
 * title made of date, document type and number is built from the text, and the file is moved into
 * the destination folder under that title. Run walks the files on a worker thread and calls
 * GetTextFromFile, RenameFile and MoveFile in that order for each one, because they pass their
 * results to each other through the text, title and fileExtension fields. Titles carrying an error
 * marker send the file to an ERRORES subfolder instead. Progress reaches the form's log label
 * through SetLogBox, and error notes collect in Log only while LogOn is true.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Tesseract;

namespace OCR_RENAMER
{
    /// <summary>
    /// Holds the settings the form edits (path, destPath and inputYear) together with the per-run
    /// counters, so a single instance serves every run in a session.
    /// </summary>
    internal class OCR
    {
        private Form1 thisForm;

        /// <summary>
        /// Shown by the form's log label at startup. During a run it holds the path of the current
        /// file.
        /// </summary>
        public string fileState = "Todo listo para comenzar.";
        /// <summary>
        /// Controls both Logger and the error-log message boxes shown at the end of Run.
        /// </summary>
        private bool LogOn = false;
        private bool NoFiles = false;
        private string text = "";
        private string title = "";
        /// <summary>
        /// Replaced for every file by GetTextFromFile before MoveFile uses it.
        /// </summary>
        private string fileExtension = ".jpg";
        /// <summary>
        /// This default is the exact value Form1 refuses to save as a chosen folder.
        /// </summary>
        public string path = "C:\\Users\\";
        public string destPath = "C:\\Users\\";
        private string[] files = new string[0];
        /// <summary>
        /// Set by the form from its year box, and 0 until that box is changed.
        /// </summary>
        public int inputYear;
        private int fileCount = 0;
        /// <summary>
        /// Counts the files still waiting after the current one, and is used only in the progress
        /// message.
        /// </summary>
        private int otherCount = 0;
        private int failCount = 0;
        /// <summary>
        /// Suffix used for retried moves into ERRORES. It is not reset at the end of Run, so it
        /// keeps counting across runs.
        /// </summary>
        private int duplicateNumber = 1;
        /// <summary>
        /// The header also serves as the empty marker: Run shows the log only when it has grown
        /// past the header, then puts the header back.
        /// </summary>
        private string Log = "Este es el registro de errores.\n";
        public string actualFile = null;
        
        public OCR(Form1 form)
        {
            thisForm = form;
        }

        /// <summary>
        /// Correr OCR (verificar directorios, llamar a rename y move para cada archivo)
        /// </summary>
        public async void Run()
        {
            // Both folders must exist. Otherwise one of the messages below names the folder that
            // is missing.
            if (Directory.Exists(path) && Directory.Exists(destPath))
            {
                // Only the files directly inside the source folder are listed, not those in its
                // subfolders.
                files = Directory.GetFiles(path); // Sacar los archivos del directorio
                fileCount = files.Length;
                // For example, with 3 files the progress message shows 2, 1 and then 0 files left.
                otherCount = fileCount - 1;

                // An empty folder still falls through. The loop runs zero times, and NoFiles only
                // suppresses the "Terminado" message.
                if (fileCount == 0)
                {
                    MessageBox.Show("No hay archivos para renombrar");
                    NoFiles = true;
                }
                // The OCR work runs on a thread-pool thread. Code after the await resumes on the
                // UI thread, which is why the line after it can set logBox.Text without Invoke.
                await Task.Run(() =>
                {
                    for (int nFile = 0; nFile < fileCount; nFile++)
                    {
                        fileState = files[nFile];
                        SetLogBox($"Quedan {otherCount} archivos por procesar." + "\n\n" + fileState);
                        GetTextFromFile(nFile);
                        SetLogBox("Renombrando");
                        RenameFile();
                        SetLogBox("Moviendo");
                        MoveFile(nFile);
                        otherCount -= 1;
                    }
                });
                // failCount counts files whose first move threw, even if the retry into ERRORES
                // then worked. With 5 files and one such failure, this reads 4 of 5.
                thisForm.logBox.Text = $"Se han procesado {fileCount - failCount} de {fileCount} archivos." + "\n\nListo para continuar.";
                if (failCount > 0)
                {
                    MessageBox.Show($"No se pudieron procesar {failCount} archivos." + "\nProbablemente ya fueron procesados y éstos sean duplicados.");
                    if (LogOn && Log != "Este es el registro de errores.\n")
                    {
                        MessageBox.Show(Log);
                        Log = "Este es el registro de errores.\n";
                    }
                }
                else
                {
                    if (!NoFiles)
                    {
                        MessageBox.Show("Terminado.");
                        if (LogOn && Log != "Este es el registro de errores.\n")
                        {
                            MessageBox.Show(Log);
                            Log = "Este es el registro de errores.\n";
                        }
                    }
                }
                // Counters and NoFiles are reset so that the next run starts from zero.
                fileCount = 0;
                NoFiles = false;
                failCount = 0;
                otherCount = 0;
            }
            else if (!Directory.Exists(path))
            {
                MessageBox.Show("La carpeta de ORIGEN no existe.");
            }
            else if (!Directory.Exists(destPath))
            {
                MessageBox.Show("La carpeta de DESTINO no existe.");
            }
            else
            {
                MessageBox.Show("Algo ha salido mal.");
            }
        }
        /// <summary>
        /// Pasar archivos uno por uno, verificando si es una imagen y obteniendo el número de factura utilizando tesseract
        /// </summary>
        private void GetTextFromFile(int nFile)
        {
            // The part after the last backslash, used only in the non-image message.
            string fileName = files[nFile].Substring(files[nFile].LastIndexOf("\\") + 1);
            string extension = Path.GetExtension(files[nFile]);
            // The comparison is case-sensitive, so a file ending in .JPG is handled as a
            // non-image.
            bool isImage = extension == ".jpeg" || extension == ".jpg" || extension == ".gif" || extension == ".png" || extension == ".bmp" || extension == ".tiff" || extension == ".tff" || extension == ".webp" || extension == ".svg" || extension == ".eps";
            if (isImage) // Verificar si en archivo es una imagen
            {
                // A new engine, reading English data from ./tessdata relative to the working
                // directory, is created and disposed for every image file.
                using (var engine = new TesseractEngine("./tessdata", "eng", EngineMode.Default))
                {

                    using (Pix image = Pix.LoadFromFile(files[nFile]))
                    {
                        int xp, yp, wp, hp;
                        // The region covers the top 3/16 of the page, starting at the horizontal
                        // middle and spanning 6/16 of the width. Division happens first: a
                        // 1000×1400 image gives 1000/16 = 62, so x = 496, width = 372, and height
                        // = 87*3 = 261.
                        xp = ((image.Width / 16) * 8);
                        yp = 0;
                        wp = ((image.Width / 16) * 6);
                        hp = ((image.Height / 16) * 3);

                        using (var page = engine.Process(image))
                        {
                            page.RegionOfInterest = new Rect(xp, yp, wp, hp);
                            text = page.GetText();
                            // Replace changes every occurrence at once, so each of these loop
                            // bodies runs at most once. Apostrophes, double quotes and acute
                            // accents all become '-'.
                            while (text.Contains('\''))
                            {
                                Logger("Replaced ' at \n" + text);
                                text = text.Replace('\'', '-');
                            }
                            while (text.Contains('\"'))
                            {
                                Logger("Replaced \" at \n" + text);
                                text = text.Replace('\"', '-');
                            }
                            while (text.Contains("´"))
                            {
                                Logger("Replaced ´ at \n" + text);
                                text = text.Replace("´", "-");
                            }
                        }
                    }
                }
            }
            else
            {
                // A file that is not an image has no text, so its title is made of ERROR words.
                text = "";
                // A .ini file gets no message box but otherwise goes through the same path as any
                // other non-image.
                if (extension != ".ini")
                {

                    MessageBox.Show($"No se pudo procesar el archivo \n{fileName}\npor" +
                        $"que su formato no es una imagen.\n{extension}");
                }
            }
            // Kept for the form and for the state text. MoveFile works from files[nFile] directly.
            actualFile = files[nFile];
            // The destination keeps the source file's own extension, taken from the last dot of its
            // name, if it has one.
            fileExtension = Path.GetExtension(actualFile);
            fileState = actualFile + " procesado.";
        }

        /// <summary>
        /// Función que mueve los archivos ya con el título correcto
        /// </summary>
        private void MoveFile(int nFile)
        {
            SetLogBox("Moviendo " + files[nFile]);
            try
            {
                // Titles holding ERRORFECHA, ERRORDOCUMENTO or ERRORNUMERO go to ERRORES. Any
                // other title goes straight into destPath.
                if (!title.Contains("ERR"))
                {
                    SetLogBox("Moviendo " + files[nFile] + " a " + destPath);

                    // File.Move without the overwrite flag throws if a file with this name is
                    // already there, as happens when two documents produce the same title. The
                    // catch below then handles the file.
                    File.Move(files[nFile], destPath + "\\" + title + fileExtension);
                }
                else
                {
                    if (title.Contains("ERR"))
                    {
                        SetLogBox("Moviendo " + files[nFile] + " a " + destPath + "/ERRORES");
                        // CreateDirectory does nothing when the folder already exists, so it can
                        // run for every error file.
                        Directory.CreateDirectory(destPath + "\\ERRORES");
                        File.Move(files[nFile], destPath + "\\ERRORES\\" + title + fileExtension);
                        Logger($"Archivo {files[nFile]} movido a {destPath}" + "\\Errores");
                    }
                }
            }
            catch
            {
                SetLogBox("Error, moviendo " + files[nFile]);
                failCount += 1;
                // When the source is still in place, it is retried in ERRORES with a "(N)" suffix.
                // duplicateNumber counts up over the whole session, so each retry takes a new number.
                if (File.Exists(files[nFile]))
                {
                    try
                    {
                        SetLogBox($"Moviendo {files[nFile]}" + $" ({duplicateNumber}) a {destPath}\\ERRORES");
                        if (Directory.Exists(destPath + "\\ERRORES"))
                        {
                            if (title.Contains("\n"))
                            {
                                title = title.Replace("\n", "");
                            }
                            // For example, title "ERRORFECHA FA 0001-00001234" with
                            // duplicateNumber 3 becomes "ERRORFECHA FA 0001-00001234(3).jpg", with
                            // no space before the bracket.
                            File.Move(files[nFile], destPath + $"\\ERRORES\\{title}" + $"({duplicateNumber})" + fileExtension);
                            Logger($"Archivo duplicado {files[nFile]}" + $" N° {duplicateNumber}");
                        }
                        else
                        {
                            Directory.CreateDirectory(destPath + "\\ERRORES\\");
                            File.Move(files[nFile], destPath + $"\\ERRORES\\{title}" + $"({duplicateNumber})" + fileExtension);
                            Logger($"Archivo sin carpeta duplicado {files[nFile]}" + $" N° {duplicateNumber}");

                        }

                    }
                    catch (Exception ex)
                    {
                        SetLogBox($"Error al mover archivo duplicado? {title} ({duplicateNumber}) a {path}\\ERRORES");
                        Logger("Error al mover duplicado " + $"\n{destPath}\\DUPLICADOS\\{title}" + $" ({duplicateNumber})" + fileExtension + $"\n{ex.Message}");
                    }

                    // Advances even when the retry threw, so some numbers can be skipped.
                    duplicateNumber += 1;
                }

                else
                {
                    try
                    {
                        SetLogBox("El archivo no existe, renombrando a como error total");
                        // Reached when the source file is no longer there. The target lies in the
                        // source folder, and any exception is shown and logged rather than
                        // rethrown.
                        File.Move(files[nFile], path + $"\\FULLERROR file {nFile} n° {duplicateNumber}" + fileExtension);
                        Logger("Moviendo " + files[nFile] + $" a {path}" + $" FULLERROR file {nFile} n° {duplicateNumber}" + fileExtension);
                    }
                    catch (Exception exi)
                    {
                        MessageBox.Show(exi.Message);
                        Logger(exi.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Función para hacer que el título siga el modelo DIA-MES-AÑO TIPO NUMERO
        /// </summary>
        private void RenameFile()
        {
            // Worked example with inputYear 2024 and text containing "Factura A", "Fecha:
            // 12/03/2024" and "N° 0001-00001234": the date becomes 12-03-2024, the type FA and the
            // number 0001-00001234.
            text = text.Trim();
            // Placeholder date. It contains no '-', so when the year is not found in the text the
            // branch below turns it into ERRORFECHA.
            string day_month_year = "XX/XX/" + inputYear.ToString();
            string tipo;
            string num;
            // The six characters before the year must be in the text, so a year among the first
            // six characters gives no date.
            if (((text.Contains("-" + inputYear.ToString())) || (text.Contains(inputYear.ToString()))) && text.IndexOf(inputYear.ToString()) >= 6)
            {
                int longFecha = 6;

                // Ten characters: the six before the year plus the year itself, for example
                // "12/03/2024" taken out of "Fecha: 12/03/2024".
                string rawDate = text.Substring(text.IndexOf(inputYear.ToString()) - longFecha, 4 + longFecha);

                if (rawDate != "0" || rawDate != "1" || rawDate != "2" || rawDate != "3" || rawDate != "4" || rawDate != "5" || rawDate != "6" || rawDate != "7" || rawDate != "8" || rawDate != "9")
                {
                    // A space stands before the text, so a date at its very start has a character
                    // before it too.
                    day_month_year = (" " + text).Substring(text.IndexOf(rawDate), 2) + text.Substring(text.IndexOf(rawDate) + 1, 3 + longFecha);
                    if (day_month_year.Contains(" "))
                    {
                        day_month_year = day_month_year.Replace(" ", "");
                    }
                }

                day_month_year = day_month_year.Trim();
                // Colons, dots and apostrophes become '-', so "12.03.2024" turns into
                // "12-03-2024", which has two dashes and skips the rebuild below.
                day_month_year = day_month_year.Replace(':', '-');
                day_month_year = day_month_year.Replace('.', '-');
                day_month_year = day_month_year.Replace('\'', '-');

                // When there is at most one '-', the date is rebuilt from fixed positions 0-1, 3-4
                // and 6-9. "12/03/2024" becomes "12032024" and then "12-03-2024". A date shorter
                // than that has no such positions and can't be read.
                if (day_month_year.IndexOf('-') == day_month_year.LastIndexOf("-") && day_month_year.Length >= 10) // Si hay a lo sumo 1 simbolo '-'
                {
                    Logger("Hay solo 1 '-' en " + day_month_year);
                    day_month_year = day_month_year.Substring(0, 2) + day_month_year.Substring(3, 2) + day_month_year.Substring(6, 4);
                    day_month_year = day_month_year.Insert(2, "-");
                    day_month_year = day_month_year.Insert(5, "-");
                }
                // Runs after the rebuild and turns every O, o, D and C into '0', so "1O-03-2024"
                // becomes "10-03-2024".
                if (day_month_year.Contains('O') || day_month_year.Contains('o') || day_month_year.Contains('D') || day_month_year.Contains('C'))
                {
                    day_month_year = fixZeros(day_month_year);
                }
                // At most one '-' still means the date was too short to be rebuilt.
                if (day_month_year.IndexOf('-') == day_month_year.LastIndexOf("-"))
                {
                    Logger($"Error al obtener fecha {day_month_year}");
                    day_month_year = "ERRORFECHA";
                }
                SetLogBox($"Obteniendo fecha {day_month_year}");
            }
            else if (day_month_year.IndexOf('-') <= -1)
            {
                SetLogBox($"Error al obtener fecha {day_month_year}");
                Logger($"Error al obtener fecha {day_month_year}");
                day_month_year = "ERRORFECHA";
            }
            else
            {
                SetLogBox($"Otro error al obtener fecha {day_month_year}");
                day_month_year = "FECHAAAA";
                Logger($"Otro error al obtener fecha {day_month_year}");
            }
            // The checks run in this order and the first match wins, so text holding both "Factura
            // A" and "Nota" is typed FA.
            if (text.Contains("ura A") || text.Contains("Factura A"))
            {
                tipo = "FA";
            }
            else if (text.Contains("ura B") || text.Contains("Factura B"))
            {
                tipo = "FB";
            }
            else if (text.Contains("sto P") || text.Contains("Presup"))
            {
                tipo = "P";
            }
            else if (text.Contains("ito A") || text.Contains("Nota"))
            {
                tipo = "NC";
            }
            else
            {
                tipo = "ERRORDOCUMENTO";
                Logger($"Error al poner tipo de doc {day_month_year} {tipo}");
            }

            SetLogBox($"Obteniendo tipo de doc {tipo}");
            if (text.Contains("N°"))
            {
                // Takes the 16 characters after "N°", or as many as the text has, as the raw
                // invoice number.
                num = text.Substring(text.IndexOf("N°") + 2, Math.Min(16, text.Length - text.IndexOf("N°") - 2));
                // For example, when "N° 0001-00001234" ends the text, only 14 characters remain
                // after N°, and trimming them gives "0001-00001234".
                num = num.Trim();
                if (num.Contains('O') || num.Contains('o') || num.Contains('D') || num.Contains('C'))
                {
                    num = fixZeros(num);
                }

                if (num.Contains("00000"))
                {
                    num = num.Trim();
                    // Keeps character 0, drops character 1 and keeps the 13 characters from index
                    // 2. It then appends the one character that follows the eight-character block
                    // starting at the first "-0" in the text. num must have at least 15 characters
                    // at this point.
                    string first = num.Substring(0, 1);
                    string rest = num.Substring(2, 13);
                    string zeroBlock = text.Substring(text.IndexOf("-0"), 8);
                    string nextChar = text.Substring(text.IndexOf(zeroBlock) + zeroBlock.Length, 1);
                    num = first + rest + nextChar;
                }
            }
            else if ((text.Contains("A00")) || (text.Contains("B00")) || (text.Contains("P00")))
            {
                if (text.Contains("A00"))
                {
                    // Takes fifteen characters from the first "A00", or up to the end of the text.
                    // A is tried before P, and P before B.
                    num = text.Substring(text.IndexOf("A00"), Math.Min(15, text.Length - text.IndexOf("A00")));
                }
                else if (text.Contains("P00"))
                {
                    num = text.Substring(text.IndexOf("P00"), Math.Min(15, text.Length - text.IndexOf("P00")));
                }
                else if (text.Contains("B00"))
                {
                    num = text.Substring(text.IndexOf("B00"), Math.Min(15, text.Length - text.IndexOf("B00")));
                }
                else
                {
                    num = text.Substring(text.IndexOf("-") - 6, 15);
                    Logger($"Error at tit_number: {num}");
                }

                if (num.Contains('O') || num.Contains('o') || num.Contains('D') || num.Contains('C'))
                {
                    num = fixZeros(num);
                }

                if (num.Contains("00000"))
                {
                    string first = num.Substring(0, 1);
                    // Same reshaping as in the N° branch: character 1 is dropped and characters 2
                    // to 14 are kept.
                    string rest = num.Substring(2, 13);
                    // The one character that follows the number in the text, if any, is appended.
                    num = first + rest + string.Concat(text.Skip(text.IndexOf(rest) + rest.Length).Take(1));
                }
            }
            else
            {
                num = "ERRORNUMERO";
                Logger($"Error obteniendo número en {day_month_year} {tipo} {num}");
            }
            // A number without any '-' becomes a marker with its own dashes, which the title shows
            // as "-ERRORNUMERO-".
            if (num.IndexOf('-') <= -1)
            {
                num = "-ERRORNUMERO-";
                Logger($"Error obteniendo número en {day_month_year} {tipo} (-) {num}");

            }
            else if (num.IndexOf('-') != num.LastIndexOf('-'))
            {
                // With more than one '-', keeps the six characters before the first '-' and the
                // '-' itself. It then adds nine characters of the text, starting where the six
                // characters after the last '-' are found, searching from index 1.
                string firstPart = num.Substring(num.IndexOf('-') - 6, 7);
                string lastPart = num.Substring(num.LastIndexOf('-') + 1, 6);
                num = firstPart + text.Substring(text.IndexOf(lastPart, 1), 9);
            }

            SetLogBox($"Obteniendo tipo de doc {num}");

            // For example, "12-03-2024 FA 0001-00001234". A file that yielded no text ends up as
            // "ERRORFECHA ERRORDOCUMENTO -ERRORNUMERO-".
            title = day_month_year + " " + tipo + " " + num;
            // Removes line breaks that the OCR text carried into any part of the title, because
            // MoveFile uses the title as a file name.
            while (title.Contains("\n"))
            {
                title = title.Replace("\n", "");
            }

        }
        /// <summary>
        /// Replaces every O, o, D and C in the whole string with '0', not only in digit positions.
        /// "N° OO12" becomes "N° 0012", and a C inside a word changes too.
        /// </summary>
        private string fixZeros(string t)
        {
            Logger("Reemplazando ceros en " + t);
            SetLogBox("Reemplazando errores por ceros\n" + t);
            if (t.Contains("O"))
            {
                t = t.Replace("O", "0");
            }
            if (t.Contains("o"))
            {
                t = t.Replace("o", "0");
            }
            if (t.Contains("D"))
            {
                t = t.Replace("D", "0");
            }
            if (t.Contains("C"))
            {
                t = t.Replace("C", "0");
            }
            return t;
        }

        /// <summary>
        /// Sets the log label on the form's own thread, as the loop runs on a worker thread.
        /// </summary>
        private void SetLogBox(string state)
        {
            // Invoke waits until the UI thread has run the assignment, so each message is shown
            // before the worker continues.
            thisForm.Invoke((Action)(() => thisForm.logBox.Text = state));
        }

        private void Logger(string log)
        {
            if (LogOn)
            {
                // Entries are separated by a "#####" line, and Run shows the collected block once
                // the run ends.
                Log += "\n#####\n" + log;
            }
        }
    }
}
