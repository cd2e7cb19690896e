/*
 * Recursive, lazily evaluated file and folder search that returns an empty sequence for a folder
 * whose enumeration throws while being set up, instead of letting the exception end the whole
 * search.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BackupPlan.IO
{
    public class EnumResult
    {
        /// <summary>
        /// Both lists start empty rather than null.
        /// </summary>
        public EnumResult()
        {
            Files = new List<string>();
            Folders = new List<string>();
        }

        public List<string> Files { get; set; }
        public List<string> Folders { get; set; }
    }

    public static class SafeFileEnumerator
    {
        /// <summary>
        /// Common used, can inherit to get file process number
        /// </summary>
        /// <param name="parentDirectory"></param>
        /// <param name="searchPattern"></param>
        /// <param name="searchOpt"></param>
        /// <returns></returns>
        public static IEnumerable<string> EnumerateDirectories(string parentDirectory, string searchPattern, SearchOption searchOpt)
        {
            try
            {
                var dirs = Enumerable.Empty<string>();
                if (searchOpt == SearchOption.AllDirectories)
                {
                    // With AllDirectories every subfolder is recursed into regardless of the
                    // pattern, so a match under a non-matching parent is still found, and each
                    // subfolder's failure is contained by its own call.
                    dirs = Directory.EnumerateDirectories(parentDirectory).SelectMany(x => EnumerateDirectories(x, searchPattern, searchOpt));
                }
                return dirs.Concat(Directory.EnumerateDirectories(parentDirectory, searchPattern));
            }
            catch (Exception)
            {
                return Enumerable.Empty<string>();
            }
        }

        public static IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOpt)
        {
            try
            {
                var files = Enumerable.Empty<string>();
                if (searchOpt == SearchOption.AllDirectories)
                {
                    files = Directory.EnumerateDirectories(path).SelectMany(x => EnumerateFiles(x, searchPattern, searchOpt));
                }
                // Deeper results come first: for root\A\a.txt and root\r.txt with pattern *.txt,
                // the sequence yields root\A\a.txt, then root\r.txt.
                return files.Concat(Directory.EnumerateFiles(path, searchPattern));
            }
            catch (Exception)
            {
                return Enumerable.Empty<string>();
            }
        }
    }
}
