// The example host's part: the manual-sync runner. After a manual-sync page has saved its settings
// (UpdateAndGetConfigSyncManual answers the config), the page posts that config here:
//   POST /ManualSync/Run/<integration>   body: the config as JSON
// The runner runs the integration's sync with its progress and message callbacks and answers
//   { Ok, Message, Progress, Messages }.
// Each integration is a static method of ManualSyncRunners named after it (one file each):
//   static Result <Integration>(string configJson, Action<int> progress, Action<string> message)
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using System.Web.Mvc;
using MicroIO.Core.Types;

namespace WebHost
{
    [Export(typeof(IController))]
    public class ManualSyncController : Controller
    {
        [HttpPost]
        public ActionResult Run(string id)
        {
            var runner = typeof(ManualSyncRunners).GetMethod(id ?? "", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase);
            if (runner == null)
                return HttpNotFound("no manual sync " + id);
            Request.InputStream.Position = 0;
            var json = new StreamReader(Request.InputStream).ReadToEnd();
            var messages = new List<string>();
            var progress = 0;
            var result = (Result)runner.Invoke(null, new object[] { json, (Action<int>)(p => progress = p), (Action<string>)messages.Add });
            return Json(new { result.Ok, result.Message, Progress = progress, Messages = messages });
        }
    }

    public static partial class ManualSyncRunners { }
}
