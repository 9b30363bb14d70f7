// Stand-in for Febucci Text Animator 1.x (TextAnimator, TAnimPlayerBase, TextAnimatorPlayer, TAnimSoundWriter): the whole text shows on the next frame, raising its event tags in order; no effects or animated typewriter.
using System;
using System.Collections;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Febucci.UI
{
    /// <summary>Works on the TextMesh Pro text of its object and raises its text's <c>&lt;?message&gt;</c> events.</summary>
    public class TextAnimator : MonoBehaviour
    {
        private static readonly Regex EventTag = new Regex(@"<\?([^>]*)>");

        public event Action<string> onEvent;

        public TMP_Text tmproText => GetComponent<TMP_Text>();

        /// <summary>Raises onEvent for each event tag of the shown text, in order.</summary>
        internal void TriggerEvents()
        {
            foreach (Match match in EventTag.Matches(tmproText.text ?? ""))
                onEvent?.Invoke(match.Groups[1].Value);
        }
    }

    public class TextAnimatorPlayer : Core.TAnimPlayerBase
    {
    }
}

namespace Febucci.UI.Core
{
    /// <summary>
    /// Shows its TextAnimator's text. The typewriter is not animated: StartShowingText finishes on
    /// the next frame, raising the text's event tags in order and then onTextShowed. SkipTypewriter
    /// finishes at once and, as in the package's default, passes over the event tags.
    /// </summary>
    public abstract class TAnimPlayerBase : MonoBehaviour
    {
        private TextAnimator m_TextAnimator;
        [NonSerialized] private Coroutine showing;

        public UnityEvent onTextShowed = new UnityEvent();

        public bool isShowingText { get; private set; }

        public TextAnimator textAnimator
        {
            get
            {
                if (m_TextAnimator == null)
                    m_TextAnimator = GetComponent<TextAnimator>();
                return m_TextAnimator;
            }
        }

        public void StartShowingText(bool restart = false)
        {
            if (showing != null)
                StopCoroutine(showing);
            isShowingText = true;
            showing = StartCoroutine(ShowWholeText());
        }

        private IEnumerator ShowWholeText()
        {
            yield return null;
            showing = null;
            isShowingText = false;
            textAnimator.TriggerEvents();
            onTextShowed.Invoke();
        }

        public void SkipTypewriter()
        {
            if (!isShowingText)
                return;
            if (showing != null)
                StopCoroutine(showing);
            showing = null;
            isShowingText = false;
            onTextShowed.Invoke();
        }

        // The typewriter is not animated, so its speed is not kept.
        public void SetTypewriterSpeed(float value) { }
    }
}

namespace Febucci.UI.Examples
{
    /// <summary>Plays a sound per shown character in the package; the stand-in shows text at once and plays nothing.</summary>
    public class TAnimSoundWriter : MonoBehaviour
    {
    }
}
