// Stand-in for the file-picker plug-in (Plugin.FilePicker), which is not served here: it asks
// for a path on the console instead of showing the phone's picker.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public string FileName { get; set; }
        public byte[] DataArray { get; set; }
    }
}

namespace Plugin.FilePicker
{
    public class CrossFilePicker
    {
        public static CrossFilePicker Current { get; } = new CrossFilePicker();

        /// <summary>
        /// Null on an empty line (cancelled); throws for a missing file or a type not allowed.
        /// </summary>
        public Task<FileData> PickFile(string[] allowedTypes)
        {
            Console.Write("مسیر فایل: ");
            var path = Console.ReadLine();
            if (string.IsNullOrEmpty(path))
            {
                return Task.FromResult<FileData>(null);
            }
            if (!allowedTypes.Contains(Path.GetExtension(path).ToLowerInvariant()))
            {
                throw new NotSupportedException(path);
            }
            return Task.FromResult(new FileData { FileName = Path.GetFileName(path), DataArray = File.ReadAllBytes(path) });
        }
    }
}
