/*
 * Plays narratives one at a time. RenderNext takes the PutFirst item if one is set, otherwise
 * dequeues, asks the factory for a renderer, subscribes to its Finished event and runs it.
 * Finished marks the reported id displayed on Game and calls RenderNext again, so the queue drains
 * itself once started by a single RenderNext call.
 */
using System;
using System.Collections.Generic;

using EvsaVex.Core.Model;

namespace EvsaVex.Core.Mobile
{
    public class SequentialRenderingQueue
    {
        private Queue<EnquedNarrative> _queue;
        private readonly Func<object, bool, INarrativeRenderer> _narrativeHandler;
        private INarrativeRenderer _currentHandler;
        /// <summary>
        /// A single slot: a second PutFirst before rendering replaces the first, and Clear leaves
        /// it in place.
        /// </summary>
        private EnquedNarrative _queueCheater;

        public Game Game { get; set; }

        public SequentialRenderingQueue(Game game, Func<object, bool, INarrativeRenderer> narrativeHandler)
        {
            _queue = new Queue<EnquedNarrative>();
            this.Game = game;
            this._narrativeHandler = narrativeHandler;
        }

        public void Enqueue(params EnquedNarrative[] narratives)
        {
            foreach (var n in narratives)
                this._queue.Enqueue(n);
        }

        public void Enqueue(IEnumerable<EnquedNarrative> narratives)
        {
            foreach (var n in narratives)
                this._queue.Enqueue(n);
        }

        public void PutFirst(EnquedNarrative narrative)
        {
            this._queueCheater = narrative;
        }

        public void Clear()
        {
            this._queue.Clear();
        }

        public void RenderNext()
        {
            EnquedNarrative current;

            if (_queueCheater != null)
            {
                current = _queueCheater;
                _queueCheater = null;
            }
            else
            {
                if (this._queue.Count == 0)
                    return;

                current = this._queue.Dequeue();
            }

            _currentHandler = _narrativeHandler(current.Narrative, current.IsReplay);
            // Subscribing before Run matters because a renderer may raise Finished inside Run, as
            // DummNarrativeRenderer does; such renderers make the whole chain run recursively on
            // one call stack.
            _currentHandler.Finished += this.Handler_Finished;
            _currentHandler.Run(current.IsReplay);
        }

        private void Handler_Finished(object sender, string narrativeId)
        {
            ((INarrativeRenderer)sender).Finished -= this.Handler_Finished;
            this.Game.MarkNarrativeDisplayed(narrativeId);
            this.RenderNext();
        }
    }
}
