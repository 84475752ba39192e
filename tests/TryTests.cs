/*
 * Runs Try.exe under Mono from a temporary folder holding it, TelriLia.dll and an empty Log
 * folder, passing one quoted argument of the form path|width|height|mode. The tests draw a small
 * PNG or GIF, run the program on it, then reopen the file to check its format and size, or read
 * the lines of the first log file. The last test calls ImageProcessor.ConvertImage in process
 * instead.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using TelriLia.Utilities;
using Xunit;

// Runs Try.exe as users run it, from a folder of its own with its Log folder, on images made here.
public class TryTests : IDisposable
{
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    public TryTests()
    {
        foreach (string file in new[] { "Try.exe", "TelriLia.dll" })
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
        Directory.CreateDirectory(Path.Combine(dir, "Log"));
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    // A 100x50 image; a GIF is a palette image.
    string MakeImage(ImageFormat format)
    {
        // ImageFormat prints its name, so the files are named photo.Png or photo.Gif.
        string path = Path.Combine(dir, "photo." + format);
        using (Bitmap bitmap = new Bitmap(100, 50))
        {
            using (Graphics graph = Graphics.FromImage(bitmap))
                graph.FillEllipse(Brushes.Teal, 0, 0, 60, 40);
            bitmap.Save(path, format);
        }
        return path;
    }

    int RunTry(string input)
    {
        // The whole input is one quoted argument, so paths with spaces stay a single argument.
        ProcessStartInfo start = new ProcessStartInfo("mono", "Try.exe \"" + input + "\"") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process process = Process.Start(start))
        {
            // Output is read to its end before waiting so the child never blocks on a full pipe.
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    static void AssertImage(Bitmap image, ImageFormat format, int width, int height)
    {
        // Disposing releases the file the Bitmap was read from, so the folder can be deleted
        // afterwards.
        using (image)
        {
            // ImageFormat equality compares format identifiers, and RawFormat gives the encoding
            // actually read from the file.
            Assert.Equal(format, image.RawFormat);
            Assert.Equal(new Size(width, height), image.Size);
        }
    }

    string[] Log()
    {
        string[] logs = Directory.GetFiles(Path.Combine(dir, "Log"));
        return logs.Length == 0 ? new string[0] : File.ReadAllLines(logs[0]);
    }

    [Fact]
    public void Mode0ReencodesAsJpegKeepingTheSize()
    {
        string path = MakeImage(ImageFormat.Png);
        // Mode 0 ignores the 40 and 30: the file becomes a JPEG still 100 by 50.
        RunTry(path + "|40|30|0");
        AssertImage(new Bitmap(path), ImageFormat.Jpeg, 100, 50);
    }

    [Fact]
    public void Mode1ResizesAPaletteImageAndZeroKeepsThatSide()
    {
        string path = MakeImage(ImageFormat.Gif);
        // Width 40 and height 0 give 40 by 50: the zero side keeps the original 50.
        RunTry(path + "|40|0|1");
        AssertImage(new Bitmap(path), ImageFormat.Jpeg, 40, 50);
    }

    [Fact]
    public void Mode2ReencodesThenResizes()
    {
        string path = MakeImage(ImageFormat.Png);
        RunTry(path + "|40|30|2");
        AssertImage(new Bitmap(path), ImageFormat.Jpeg, 40, 30);
    }

    [Fact]
    public void FewerFieldsOrAnotherModeLeaveTheFileAndLogNothing()
    {
        string path = MakeImage(ImageFormat.Png);
        RunTry(path + "|40|30");
        // Neither three fields nor mode 3 change the file; it stays a 100 by 50 PNG.
        RunTry(path + "|40|30|3");
        AssertImage(new Bitmap(path), ImageFormat.Png, 100, 50);
        Assert.Empty(Log());
    }

    [Fact]
    public void AFailingMode2LogsBothErrors()
    {
        // A missing file in mode 2 gives two log lines, the ConvertToJPG error first and then the
        // Main error.
        RunTry(Path.Combine(dir, "missing.png") + "|40|30|2");
        string[] log = Log();
        Assert.Equal(2, log.Length);
        Assert.Contains("Error in Void ConvertToJPG", log[0]);
        Assert.Contains("Error in Void Main", log[1]);
    }

    [Fact]
    public void WithoutTheLogFolderAnErrorEndsWithoutACrash()
    {
        Directory.Delete(Path.Combine(dir, "Log"));
        // With no Log folder the failed write is swallowed and the program still exits with code
        // 0.
        Assert.Equal(0, RunTry(Path.Combine(dir, "missing.png") + "|40|30|2"));
    }

    [Fact]
    public void ConvertImageFromAnImageSavesAndReturnsTheJpeg()
    {
        string path = MakeImage(ImageFormat.Gif);
        MemoryStream stream;
        using (Image image = Image.FromFile(path))
            stream = ImageProcessor.ConvertImage(image, ImageFormat.Jpeg, 40, 30, path);
        AssertImage(new Bitmap(path), ImageFormat.Jpeg, 40, 30);
        AssertImage(new Bitmap(stream), ImageFormat.Jpeg, 40, 30);
    }
}
