/*
 * Asset holding the slide tutorial's steps, each with text, extra info, an optional image and a
 * popup number. LearnModeController looks a step up by its ID and takes the first match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxroDor.Pka
{
    public class SlideTutorialContainer : ScriptableObject
    {
        [SerializeField]
        private List<Step> _steps;

        /// <summary>
        /// IDs must cover 1..Count for every slide to be reachable, because OpenNextSlide steps the
        /// counter by one and First throws when no step has that ID.
        /// </summary>
        public List<Step> Steps => _steps;

        [Serializable]
        public struct Step
        {
            [SerializeField]
            private int _id;
            [SerializeField]
            [TextArea]
            private string _text;
            [SerializeField]
            [TextArea]
            private string _moreInfo;
            [SerializeField]
            private Sprite _sprite;
            [SerializeField]
            private int _numberOfClicks;
            [SerializeField]
            private int _popupNumber;

            public int ID { get { return _id; } set { _id = value; } }
            public string Text { get { return _text; } set { _text = value; } }
            public string MoreInfo { get { return _moreInfo; } set { _moreInfo = value; } }
            public Sprite Sprite { get { return _sprite; } set { _sprite = value; } }
            public int NumberOfClicks { get { return _numberOfClicks; } set { _numberOfClicks = value; } }
            public int PopupNumber { get { return _popupNumber; } set { _popupNumber = value; } }
         }
    }
}
