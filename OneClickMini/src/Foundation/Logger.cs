/*
 * Routes application messages to log4net through one shared Logger instance. SetLogger registers
 * that instance. The static _Output helpers store every message as the last message and forward it
 * only when an instance is registered, so messages sent before registration are kept only in
 * _lastMsg. Init loads the log4net configuration from an XML file, and SetType chooses the log4net
 * logger that OutputMsg writes to.
 */
using System;
using System.IO;

namespace OneClickMini.Foundation
{
    public class Logger
    {
        /// <summary>
        /// The shared target of all static helpers; null until SetLogger is called.
        /// </summary>
        private static Logger _logger = null;
        /// <summary>
        /// The latest message passed to any static helper, kept whether or not it was actually
        /// logged.
        /// </summary>
        private static string _lastMsg = string.Empty;

        private System.Type _type;
        private bool _init;

        public enum LOG_LEVEL { DebugLevel, InfoLevel, WarningLevel, ErrorLevel, FatalLevel };

        public Logger() { }

        /// <summary>
        /// Finalizing any Logger shuts down log4net for the whole process, not just for this
        /// instance.
        /// </summary>
        ~Logger()
        {
            Term();
        }

        public bool IsInit
        {
            get { return _init; }
        }

        public static void SetLogger(Logger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Configures log4net from the XML file at path and then marks the instance as initialized.
        /// </summary>
        public void Init(string path)
        {
            log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(path));

            _init = true;
        }

        public void Term()
        {
            log4net.LogManager.Shutdown();

            _init = false;
        }

        public void SetType(Type main)
        {
            _type = main;
        }

        /// <summary>
        /// Maps each level to the matching log4net call. Returns true only when that level is
        /// enabled and the message was written, and false when the level is disabled.
        /// </summary>
        public virtual bool OutputMsg(LOG_LEVEL level, string msg)
        {
            var logger = log4net.LogManager.GetLogger(_type);
            if (logger == null)
                return false;
        
            switch(level)
            {
                case LOG_LEVEL.DebugLevel:
                    if ( logger.IsDebugEnabled )
                    {
                        logger.Debug(msg);
                        return true;
                    }
                    break;
                case LOG_LEVEL.InfoLevel:
                    if (logger.IsInfoEnabled)
                    {
                        logger.Info(msg);
                        return true;
                    }
                    break;
                case LOG_LEVEL.WarningLevel:
                    if (logger.IsWarnEnabled)
                    {
                        logger.Warn(msg);
                        return true;
                    }
                    break;
                case LOG_LEVEL.ErrorLevel:
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error(msg);
                        return true;
                    }
                    break;
                case LOG_LEVEL.FatalLevel:
                    if (logger.IsFatalEnabled)
                    {
                        logger.Fatal(msg);
                        return true;
                    }
                    break;
            }
            
            return false;
        }

        public static string _GetLastMsg()
        {
            return _lastMsg;
        }

        public static void _OutputErrorMsg(string msg)
        {
            _lastMsg = msg;

            if (_logger != null)
                _logger.OutputErrorMsg(msg);
        }

        /// <summary>
        /// The message is built with string.Format, so placeholders in format must match the
        /// supplied args.
        /// </summary>
        public static void _OutputErrorMsg(string format, params object[] args)
        {
            string msg = string.Format(format, args);
            _lastMsg = msg;

            if (_logger != null)
                _logger.OutputErrorMsg(msg);
        }

        public static void _OutputMsg(LOG_LEVEL level, string msg)
        {
            _lastMsg = msg;

            if (_logger != null)
                _logger.OutputMsg(level, msg);
        }

        public static void _OutputMsg(LOG_LEVEL level, string format, params object[] args)
        {
            string msg = string.Format(format, args);
            _lastMsg = msg;

            if (_logger != null)
                _logger.OutputMsg(level, msg);
        }

        /// <summary>
        /// Error messages from the static helpers go through the virtual OutputMsg, so a derived
        /// Logger can redirect them.
        /// </summary>
        private void OutputErrorMsg(string msg)
        {
            OutputMsg(LOG_LEVEL.ErrorLevel, msg);
        }
    }
}
