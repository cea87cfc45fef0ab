using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Pka
{
    // The graph's bars, one for each angle of the active set: up from the zero line as far as the gap is loose,
    // down as far as it is tight, each labelled with its angle.
    public class GraphView : MonoBehaviour
    {
        [SerializeField]
        private GraphPoints _graphPoints;
        [SerializeField]
        private RectTransform[] _bars;
        [SerializeField]
        private float _pixelsPerUnit;

        public void ImplantStateUpdated()
        {
            for (int i = 0; i < _bars.Length; i++)
            {
                var angleIndex = _graphPoints.GetAngleIndexFromInSetIndex(i);
                _bars[i].gameObject.SetActive(angleIndex != -1);
                if (angleIndex == -1)
                {
                    continue;
                }

                var height = _graphPoints.GetDistance(angleIndex) * _pixelsPerUnit;
                _bars[i].sizeDelta = new Vector2(_bars[i].sizeDelta.x, Mathf.Abs(height));
                _bars[i].anchoredPosition = new Vector2(_bars[i].anchoredPosition.x, height / 2);
                _bars[i].GetComponentInChildren<Text>().text = _graphPoints.GetAngleVal(angleIndex) + "°";
            }
        }
    }
}
