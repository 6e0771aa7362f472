using System;
using System.Collections;
using Core.Utils;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Plays states on the Animator beside it, with a callback once the clip has played.
    /// </summary>
    public class UIAnimator : BaseBehaviour
    {
        /// <summary>
        /// The callback comes after the clip's length, never within this call.
        /// </summary>
        public void PlayAnimation(string state, Action onFinished = null)
        {
            Animator animator = GetComponent<Animator>();
            animator.Play(state);
            if (onFinished != null)
            {
                StartCoroutine(CallAfterClip(animator.clipLength, onFinished));
            }
        }

        private IEnumerator CallAfterClip(float clipLength, Action onFinished)
        {
            yield return new WaitForSeconds(clipLength);
            onFinished();
        }
    }
}
