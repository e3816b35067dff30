/*
 * Tree node for the folder tree: display name, full path and child folders.
 */
using System.Collections.Generic;

namespace PDF_Filer.Models
{
    /// <summary>
    /// 登録する全てのフォルダのtreeviewクラス
    /// </summary>
    public sealed class Dto
    {
        public Dto(string name, string path)
        {
            this.Name = name;
            this.Path = path;
        }

        public string Name { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Starts empty, so AddSubDirectories can add children without a null check.
        /// </summary>
        public List<Dto> Dtos { get; set; } = new List<Dto>();
    }
}
