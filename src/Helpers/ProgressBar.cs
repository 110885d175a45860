using System;

namespace ReadingExcelODS.Helpers
{
    /// <summary>
    /// A one-line text bar on the console, redrawn in place at each report.
    /// </summary>
    internal class ProgressBar : IDisposable
    {
        private const int BlockCount = 20;

        /// <summary>
        /// value is the fraction done; it is held between 0 and 1, so a negative first report
        /// draws 0 %.
        /// </summary>
        public void Report(double value)
        {
            value = Math.Max(0, Math.Min(1, value));
            int blocks = (int)(value * BlockCount);
            Console.Write($"\r[{new string('#', blocks)}{new string('-', BlockCount - blocks)}] {(int)(value * 100),3}%");
        }

        public void Dispose()
        {
            Console.WriteLine();
        }
    }
}
