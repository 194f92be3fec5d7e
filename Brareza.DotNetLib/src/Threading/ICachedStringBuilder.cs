/*
 * Disposable wrapper that exposes a StringBuilder together with its capacity, length and append
 * calls for strings, objects, characters and line endings.
 */
using System;
using System.Text;

namespace Brareza.DotNetLib.Threading
{
    internal interface ICachedStringBuilder : IDisposable
    {
        StringBuilder Builder { get; }

        int Capacity { get; }
        int Length { get; }

        void Append(string value);
        void Append(object value);
        void AppendLine(string value);
        void AppendLine();
        void Append(char sym);
    }
}
