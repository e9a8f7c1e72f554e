using System;
using System.Diagnostics;

namespace TorviTro
{
    /// <summary>
    /// Writes the library's log lines through System.Diagnostics.Trace, so the program that
    /// hosts the library picks where they go.
    /// </summary>
    internal class BaseLogger
    {
        private readonly string m_strProduct;
        private readonly string m_strComponent;

        /// <summary>
        /// Creates a logger whose lines carry the product and component names.
        /// </summary>
        public BaseLogger(string strProduct, string strComponent)
        {
            m_strProduct = strProduct;
            m_strComponent = strComponent;
        }

        /// <summary>
        /// Writes an enter line for the named call now and a leave line when disposed.
        /// </summary>
        public IDisposable TraceEx(string strName)
        {
            Write("TRACE", "Enter " + strName);
            return new Leave(this, strName);
        }

        /// <summary>
        /// Writes an info line.
        /// </summary>
        public void Info(string format, params object[] args)
        {
            Write("INFO", string.Format(format, args));
        }

        /// <summary>
        /// Writes an error line.
        /// </summary>
        public void Error(string format, params object[] args)
        {
            Write("ERROR", string.Format(format, args));
        }

        /// <summary>
        /// Writes an error line for an exception.
        /// </summary>
        public void Error(Exception exception)
        {
            Write("ERROR", exception.ToString());
        }

        private void Write(string strLevel, string strMessage)
        {
            Trace.WriteLine(string.Format("{0} {1}.{2}: {3}", strLevel, m_strProduct, m_strComponent, strMessage));
        }

        /// <summary>
        /// Writes the leave line of a TraceEx call when disposed.
        /// </summary>
        private class Leave : IDisposable
        {
            private readonly BaseLogger m_logger;
            private readonly string m_strName;

            public Leave(BaseLogger logger, string strName)
            {
                m_logger = logger;
                m_strName = strName;
            }

            public void Dispose()
            {
                m_logger.Write("TRACE", "Leave " + m_strName);
            }
        }
    }
}
