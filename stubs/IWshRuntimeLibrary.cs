// Stand-in for the Windows Script Host object model (IWshRuntimeLibrary, a COM library that NuGet does not
// serve). It holds only the shortcut reading that Models/ファイルを取得する.cs calls: the target of a .lnk file is read
// from the file itself (Shell Link format, LinkInfo: local base path or network share, plus common path
// suffix). No COM.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; }
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink) => new WshShortcut(File.ReadAllBytes(pathLink));

        private class WshShortcut : IWshShortcut
        {
            public string TargetPath { get; } = string.Empty;

            public WshShortcut(byte[] link)
            {
                int linkFlags = BitConverter.ToInt32(link, 0x14);
                int pos = 0x4C;                                                   // after the ShellLinkHeader
                if ((linkFlags & 0x01) != 0) pos += 2 + BitConverter.ToUInt16(link, pos); // HasLinkTargetIDList
                if ((linkFlags & 0x02) == 0) return;                              // no LinkInfo

                int headerSize = BitConverter.ToInt32(link, pos + 0x04);
                int linkInfoFlags = BitConverter.ToInt32(link, pos + 0x08);
                bool hasLocalBasePath = (linkInfoFlags & 0x01) != 0;
                // Headers of 0x24 bytes or more also hold the two paths in UTF-16.
                if (headerSize >= 0x24)
                {
                    TargetPath = (hasLocalBasePath ? ReadUnicode(link, pos + BitConverter.ToInt32(link, pos + 0x1C)) : "")
                        + ReadUnicode(link, pos + BitConverter.ToInt32(link, pos + 0x20));
                }
                else
                {
                    TargetPath = (hasLocalBasePath ? ReadAnsi(link, pos + BitConverter.ToInt32(link, pos + 0x10)) : "")
                        + ReadAnsi(link, pos + BitConverter.ToInt32(link, pos + 0x18));
                }
                // A link to a network share has no local base path: the share's NetName comes before the suffix.
                if (!hasLocalBasePath && (linkInfoFlags & 0x02) != 0)
                {
                    int net = pos + BitConverter.ToInt32(link, pos + 0x14);   // CommonNetworkRelativeLink
                    int netNameOffset = BitConverter.ToInt32(link, net + 0x08);
                    string netName = netNameOffset > 0x14 ? ReadUnicode(link, net + BitConverter.ToInt32(link, net + 0x14))
                        : ReadAnsi(link, net + netNameOffset);
                    TargetPath = TargetPath.Length == 0 ? netName : netName + @"\" + TargetPath;
                }
            }

            private static string ReadAnsi(byte[] link, int start)
            {
                // The ANSI strings are in the system code page (932 on Japanese Windows).
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                var ansi = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage);
                return ansi.GetString(link, start, Array.IndexOf(link, (byte)0, start) - start);
            }

            private static string ReadUnicode(byte[] link, int start)
            {
                int end = start;
                while (link[end] != 0 || link[end + 1] != 0) end += 2;
                return Encoding.Unicode.GetString(link, start, end - start);
            }
        }
    }
}
