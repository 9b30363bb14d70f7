// Stand-in for AeLa.EasyFeedback's FeedbackForm and Report: the form keeps the current report and its attachments and sends nothing.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace AeLa.EasyFeedback
{
    /// <summary>
    /// The feedback form. Show starts a new report and raises OnFormOpened, Hide raises
    /// OnFormClosed (the scenes hook the game's handlers to these two). Nothing is drawn or sent.
    /// </summary>
    public class FeedbackForm : MonoBehaviour
    {
        public UnityEvent OnFormOpened = new UnityEvent();
        public UnityEvent OnFormClosed = new UnityEvent();

        public Report CurrentReport = new Report();
        public bool IsOpen { get; private set; }

        public void Show()
        {
            CurrentReport = new Report();
            IsOpen = true;
            OnFormOpened.Invoke();
        }

        public void Hide()
        {
            if (!IsOpen) return;
            IsOpen = false;
            OnFormClosed.Invoke();
        }
    }

    /// <summary>One feedback report: the files attached to it, read when attached.</summary>
    public class Report
    {
        public class Attachment
        {
            public string Name;
            public string FilePath;
            public byte[] Data;
        }

        public readonly List<Attachment> Attachments = new List<Attachment>();

        public void AttachFile(string name, string filePath)
        {
            Attachments.Add(new Attachment { Name = name, FilePath = filePath, Data = File.ReadAllBytes(filePath) });
        }
    }
}
