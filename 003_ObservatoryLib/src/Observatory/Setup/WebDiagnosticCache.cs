/*
 * Sends diagnostic events to a web endpoint as a query string, one request at a time, and stops
 * taking new events after the first failure. Save either starts a send or queues the event behind
 * the one in flight. When a send finishes, the worker takes the next queued event under the same
 * lock, so only one request is outstanding at a time. The first OK reply may list event types the
 * server wants, which triggers extra version and system reports through Save.
 */
using ObservatoryLib;
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.IO;

namespace Observatory.Setup
{
    /// <summary>
    /// Sends events one at a time on the thread pool. Items that arrive while a send is in flight
    /// wait in _ToSave. Each goes to _Url, or to the address under DiagnosticsUrl in ObsConfig.txt.
    /// </summary>
    public class WebDiagnosticCache : IDiagnosticCache 
    {
        const string _Url = "http://www.diagnostics.example/DiagnosticLog.aspx";

        /// <summary>
        /// Guards _IsWorking and _ToSave, so that deciding between sending and queueing, and
        /// handing off the next item, happen atomically.
        /// </summary>
        object _Baton = new object();

        IObsLogger _Logger = new ObsLogger();

        Queue<DiagnosticEvent> _ToSave = new Queue<DiagnosticEvent>();

        /// <summary>
        /// _IsWorking stays true from the first send until a finished send finds the queue empty.
        /// </summary>
        bool _IsWorking, _FailureOccured, _ReceivedFirstResponse;
        bool _EnableDiagnostics;

        Func<string> _GetGraphicsCardInfo;

        public WebDiagnosticCache(Func<string> getGraphicsCardInfo)
        {
            _GetGraphicsCardInfo = getGraphicsCardInfo;
            _Logger.Subscribe(ObsLogger.DiagnosticsLogger);
            _EnableDiagnostics = Config.Get().BoolValueOf("EnableDiagnostics",true);
        }

        public void Save(DiagnosticEvent item)
        {
            if (_FailureOccured) return;

            if(!_EnableDiagnostics)
            {
                _Logger.Debug("Ignoring diagnostic save request because of config.");
                return;
            }

            lock (_Baton)
            {
                if (_IsWorking)
                {
                    _Logger.Debug("queueing item to save...");
                    _ToSave.Enqueue(item);
                    return;
                }
                _Logger.Debug("saving item immediately...");
                _IsWorking = true;
                // DoSave only queues work to the thread pool, so the lock is released at once and
                // the request runs outside it.
                DoSave(item);
            }
        }

        void DoSave(DiagnosticEvent item)
        {
            ThreadPool.QueueUserWorkItem((_) =>
             {
                 try
                 {
                     byte[] data = item.Serialize(MaxBytesInDiagEvent);
                     string slug = UrlSerializer.HumanReadableByteString(data);

                     // The message is the whole serialized event, with the payload capped at
                     // MaxBytesInDiagEvent bytes, written as a readable byte string without
                     // dashes; the endpoint is read from config on every send.
                     slug = slug.Replace("-", "");

                     var url = Config.Get().ValueOf("DiagnosticsUrl", _Url) + "?msg=" + slug;
                     var request = (HttpWebRequest)WebRequest.Create(url);

                     _Logger.Debug("request is " + data.Length + " bytes.");
                     _Logger.Debug("url is: " + url.Length + " chars...");

                     string result;
                     using (var response = request.GetResponse())
                         result = new StreamReader(response.GetResponseStream()).ReadToEnd();

                     HandleResponse(item, result);

                     lock (_Baton)
                     {
                         // Reports queued by HandleResponse are picked up here, because they are
                         // enqueued while _IsWorking is still true.
                         if (_ToSave.Count > 0) DoSave(_ToSave.Dequeue());
                         else _IsWorking = false;
                     }
                 }
                 catch (Exception e)
                 {
                     _Logger.Debug("EXCEPTION in WebDiagnosticCache: " + e);
                     // After any exception, including one from a non-numeric type code in the
                     // reply, Save drops every later event.
                     _FailureOccured = true;
                 }
             });
        }

        private void HandleResponse(DiagnosticEvent item, string result)
        {
            _Logger.Debug("response: " + result + " for item " + item.ToString());
            bool fetch = false;
            lock (_Baton)
            {
                if (!result.StartsWith("OK"))
                {
                    _FailureOccured = true;
                    return;
                }

                // Only the first OK reply is checked for server requests; later replies are just
                // logged.
                if (!_ReceivedFirstResponse)
                {
                    _ReceivedFirstResponse = true;
                    fetch = true;
                }
            }

            if (fetch) QueueNextRequestsFromHQ(result);
        }

        const int MaxBytesInDiagEvent = 750;

        private void QueueNextRequestsFromHQ(string result)
        {
            if (!result.Contains('|')) return;

            // Everything after the first '|' is parsed as integer type codes: a reply of OK|3|5
            // yields two codes, and a non-numeric part makes int.Parse throw.
            var reqs = new Queue<DiagnosticType>(result.Split('|').Skip(1).Select(i => (DiagnosticType)int.Parse(i)));

            if(reqs.Contains(DiagnosticType.VersionInfo)) ReportOnVersion();
            if(reqs.Contains(DiagnosticType.SystemLog)) ReportOnSystemLog();
        }

        private void ReportOnVersion()
        {
            try
            {
                this.Save(new DiagnosticEvent(DateTime.UtcNow, "", DiagnosticType.VersionInfo, "1.0.1"));
            }
            catch (Exception e)
            {
                _Logger.Error("Failed to get version info..." + e);
            }
        }

        private void ReportOnSystemLog()
        {
            try
            {
                var info = _GetGraphicsCardInfo() + "|" + Environment.OSVersion.ToString();
                this.Save(new DiagnosticEvent(DateTime.UtcNow, "", DiagnosticType.SystemLog, info));
            }
            catch (Exception e)
            {
                _Logger.Error("failed to get system info... " + e);
            }
        }
    }
}
