// Stand-in for Unity's coroutine and async types: yield instructions, Coroutine, AsyncOperation, ResourceRequest.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    // Unity runs a CustomYieldInstruction as a nested IEnumerator that waits while keepWaiting.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_Until;
        public WaitForSecondsRealtime(float time) { m_Until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_Until; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_YieldFrame;
        internal bool m_YieldedAtEnd, m_Stopped;
        internal double m_WakeTime;
    }

    // Done from the frame given (Time.frameCount) on; the default is done at once.
    public class AsyncOperation : YieldInstruction
    {
        internal int m_DoneFrame;
        internal AsyncOperation() { }
        internal AsyncOperation(int doneFrame) { m_DoneFrame = doneFrame; }
        /// <summary>
        /// Only isDone is offered here, while Unity's AsyncOperation also reports progress and
        /// raises a completed event.
        /// </summary>
        public bool isDone { get { return Time.s_FrameCount >= m_DoneFrame; } }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        /// <summary>
        /// The asset is already loaded when the request is made, and isDone turns true on the next
        /// frame, while in Unity the load runs in the background.
        /// </summary>
        internal ResourceRequest(Object asset) : base(Time.s_FrameCount + 1) { m_Asset = asset; }
        public Object asset { get { return m_Asset; } }
    }
}
