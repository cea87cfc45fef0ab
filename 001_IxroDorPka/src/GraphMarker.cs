using UnityEngine;

namespace IxroDor.Pka
{
    // The marker under the graph's bars: steps through the active set's angles and stops at either end.
    public class GraphMarker : MonoBehaviour
    {
        [SerializeField]
        private GraphPoints _graphPoints;
        [SerializeField]
        private float _firstBarX;
        [SerializeField]
        private float _barSpacing;

        private int _inSetIndex;

        public void MoveToNext()
        {
            if (_graphPoints.GetAngleIndexFromInSetIndex(_inSetIndex + 1) != -1)
            {
                _inSetIndex++;
            }
            Place();
        }

        public void MoveToPrevious()
        {
            if (_inSetIndex > 0)
            {
                _inSetIndex--;
            }
            Place();
        }

        public int CurrentFlexionAngle()
        {
            // a set of fewer angles may have become active since the marker moved: it stops at that set's last angle
            while (_graphPoints.GetAngleIndexFromInSetIndex(_inSetIndex) == -1)
            {
                MoveToPrevious();
            }
            return _graphPoints.GetAngleVal(_graphPoints.GetAngleIndexFromInSetIndex(_inSetIndex));
        }

        private void Place()
        {
            var rectTransform = (RectTransform)transform;
            rectTransform.anchoredPosition = new Vector2(_firstBarX + _inSetIndex * _barSpacing, rectTransform.anchoredPosition.y);
        }
    }
}
