/*
 * Reads an image path, width, height and mode from the command line, then re-encodes and/or
 * resizes that file in place as JPEG, appending any error to a daily log beside the executable.
 * Mode 0 only re-encodes, 1 only resizes, and 2 does both in that order; other modes do nothing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Drawing.Imaging;
using TelriLia.Utilities;

namespace Try
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                string inputs = string.Empty;

                // Arguments are rejoined with spaces so a path split by the shell is whole again,
                // and the fields are separated by '|'. Example: args "C:\a" and "b.png|100|50|2"
                // give "C:\a b.png", "100", "50" and "2 ", and Convert.ToInt32 accepts the
                // trailing space.
                for (int index = 0; index <= args.Length - 1; index++)
                {
                    inputs = inputs + args[index] + " ";
                }

                string[] input = inputs.Split('|');

                if (input.Length < 4) System.Environment.Exit(0);

                if (Convert.ToInt32(input[3]) == 0)
                {
                    ConvertToJPG(ref input[0]);
                }
                else if (Convert.ToInt32(input[3]) == 1)
                {
                    // A width or height of zero or less keeps the image's own size for that side.
                    ImageProcessor.ConvertImage(input[0], ImageFormat.Jpeg, Convert.ToInt32(input[1]), Convert.ToInt32(input[2]));
                }
                else if (Convert.ToInt32(input[3]) == 2)
                {
                    ConvertToJPG(ref input[0]);
                    ImageProcessor.ConvertImage(input[0], ImageFormat.Jpeg, Convert.ToInt32(input[1]), Convert.ToInt32(input[2]));
                }
            }
            catch (Exception ex)
            {
                ActivityLog("Error in " + MethodInfo.GetCurrentMethod() + " - " + ex.Message);
            }
        }

        static void ConvertToJPG(ref string strFilePath)
        {
            try
            {
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(strFilePath))
                {
                    image.Save(strFilePath + ".tmp", System.Drawing.Imaging.ImageFormat.Jpeg);
                    // Disposing here releases the image's hold on the file, so the delete below
                    // can succeed.
                    image.Dispose();
                    File.Delete(strFilePath);
                    File.Move(strFilePath + ".tmp", strFilePath);
                }
            }
            catch (Exception ex)
            {
                ActivityLog("Error in " + MethodInfo.GetCurrentMethod() + " - " + ex.Message);
            }
        }

        public static void ActivityLog(string strLog)
        {
            TextWriter tw = null;
            try
            {
                // Appends to a file named after the current day, in a Log folder next to the
                // executable.
                tw = new StreamWriter(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Log\\JSE-" + string.Format("{0:dd-MM-yyyy}", DateTime.Now) + ".log", true);
                strLog = "[" + DateTime.Now + "] - " + strLog;
                tw.WriteLine(strLog);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in ActivityLog - " + ex.Message);
            }
            finally
            {
                if (tw != null)
                    tw.Close();
            }
        }
    }
}
