// Stand-in for the host IDE: its utility classes, as the DocExport plug-in uses them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PELTELOR.ElreVia.Utilities
{
    /// <summary>
    /// The host's list.
    /// </summary>
    public class LList<T> : List<T>
    {
        public LList()
        {
        }

        public LList(IEnumerable<T> items)
            : base(items)
        {
        }
    }

    /// <summary>
    /// The host's dictionary.
    /// </summary>
    public class LDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }

    /// <summary>
    /// The host's string builder.
    /// </summary>
    public class LStringBuilder
    {
        private readonly StringBuilder _sb = new StringBuilder();

        public int Length
        {
            get { return _sb.Length; }
        }

        public LStringBuilder Append(string stText)
        {
            _sb.Append(stText);
            return this;
        }

        public LStringBuilder Insert(int nIndex, string stText)
        {
            _sb.Insert(nIndex, stText);
            return this;
        }

        public override string ToString()
        {
            return _sb.ToString();
        }
    }

    public static class Fun
    {
        /// <summary>
        /// The first item that matches, or the default value.
        /// </summary>
        public static T Find<T>(Predicate<T> match, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                if (match(item))
                    return item;
            }
            return default(T);
        }
    }

    public static class ListExtensions
    {
        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (T item in items)
                list.Add(item);
        }
    }

    /// <summary>
    /// File access of the host.
    /// </summary>
    public static class AuthFile
    {
        /// <summary>
        /// Opens the file for writing; it is created, or truncated when it exists.
        /// </summary>
        public static Stream OpenWrite(string stPath)
        {
            return new FileStream(stPath, FileMode.Create, FileAccess.Write);
        }

        public static bool Exists(string stPath)
        {
            return File.Exists(stPath);
        }

        public static void Delete(string stPath)
        {
            File.Delete(stPath);
        }

        public static void WriteAllBytes(string stPath, byte[] data)
        {
            File.WriteAllBytes(stPath, data);
        }

        public static DateTime GetLastWriteTime(string stPath)
        {
            return File.GetLastWriteTime(stPath);
        }
    }
}
