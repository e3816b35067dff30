/*
 * Round-trips a string through Shift_JIS bytes, so characters that Shift_JIS cannot encode come
 * back as replacement characters.
 */
using System.Text;

namespace PDF_Filer.Models
{
    /// <summary>
    /// UTF8からShiftJISに変換する
    /// </summary>
    public static class 文字形式の変換
    {
        public static string ConvertUtf8ToShiftJis(string utf8String)
        {
            // コードページの文字コードを登録する
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            // UTF-8の文字列をバイト配列に変換する
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(utf8String);

            // バイト配列をShift-JISに変換する
            byte[] shiftJisBytes = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding("Shift_JIS"), utf8Bytes);

            // Shift-JISのバイト配列を文字列に変換して戻す
            return Encoding.GetEncoding("Shift_JIS").GetString(shiftJisBytes);
        }

    }
}
