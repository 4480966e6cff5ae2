/*
 * Builds a 16x16 single-colour icon for a log level; the switch pairs Error with ToolError and
 * ProfileEnd with ProfileStart, and unlisted levels get gray.
 */
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Placeholder log level icons: a plain 16x16 colour for each level, made in code (there is no art).
    /// </summary>
    public static class LogLevelIconExtensions
    {
        public static BitmapSource GetDisplayIcon(this LogLevel level)
        {
            Color colour;
            switch (level)
            {
                case LogLevel.Warning: colour = Colors.Orange; break;
                case LogLevel.Error:
                case LogLevel.ToolError: colour = Colors.Red; break;
                case LogLevel.ToolException: colour = Colors.DarkRed; break;
                case LogLevel.ProfileStart:
                case LogLevel.ProfileEnd: colour = Colors.SteelBlue; break;
                default: colour = Colors.Gray; break;
            }

            // Bytes go in B, G, R, A order to match Bgra32; 256 repeats of four bytes give 1024
            // bytes.
            byte[] pixels = Enumerable.Repeat(new[] { colour.B, colour.G, colour.R, colour.A }, 16 * 16)
                .SelectMany(pixel => pixel).ToArray();
            // Stride is 16 pixels × 4 bytes = 64 bytes a row.
            BitmapSource icon = BitmapSource.Create(16, 16, 96, 96, PixelFormats.Bgra32, null, pixels, 16 * 4);
            // Freezing makes the bitmap read-only so it can be shared across threads.
            icon.Freeze();
            return icon;
        }
    }
} // LORVIVIO.Editor namespace
