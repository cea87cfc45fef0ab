using System;
using UnityEngine;

namespace IxroDor.Pka
{
    // The planning graph's model. The bones are never on screen together, but each one stands at the same place
    // when it is, so a bone's own space is one frame for the whole knee. There the tibial implant's top edge is the
    // tray, the femoral implant's top edge is an arc about its pivot, and the femur flexes about a femur-fixed axis.
    // Lengths are in graph units (the canvas units of that frame); BarScaleMM turns them into mm.
    public class GraphHelper : MonoBehaviour
    {
        public const float BarScaleMM = 0.2f;

        public Action ImplantStateUpdated;
        public Action<float> ProudnessUpdate;
        public Action<float> TipDistanceUpdate;

        [SerializeField]
        private GraphPoints _graphPoints;
        [SerializeField]
        private Implant _tibiaImplant;
        [SerializeField]
        private Implant _femurImplant;
        // each bone's cut surface: where its implant's underside sits when seated
        [SerializeField]
        private RectTransform _tibiaCut;
        [SerializeField]
        private RectTransform _femurCut;
        // the femur-fixed point the knee flexes about
        [SerializeField]
        private RectTransform _flexionAxis;

        private bool _isFemur;

        public void Init()
        {
            _isFemur = false;
            _graphPoints.ActiveSet = 0;
        }

        public void SwitchCurrent()
        {
            _isFemur = !_isFemur;
        }

        public void TransitionFinished(Transform implant)
        {
            UpdateState(implant);
        }

        // An implant moved: the gap at every angle, then the proudness of the current implant and the tip distance.
        public void UpdateState(Transform implant)
        {
            for (int i = 0; i < _graphPoints.Distances.Length; i++)
            {
                _graphPoints.Distances[i] = GetDistance(_graphPoints.GetAngleVal(i));
            }
            ImplantStateUpdated?.Invoke();
            ProudnessUpdate?.Invoke(GetProudness(_isFemur));
            TipDistanceUpdate?.Invoke(GetMaxTipDistance());
        }

        public void SetAngleSet(int set)
        {
            _graphPoints.ActiveSet = set;
            UpdateState(_isFemur ? _femurImplant.transform : _tibiaImplant.transform);
        }

        // The signed gap between the femoral arc and the tibial tray with the knee flexed that far: >= 0 loose, < 0 tight.
        public float GetDistance(int flexionAngle)
        {
            Rect tray = _tibiaImplant.RectTrans.rect;
            Rect femur = _femurImplant.RectTrans.rect;
            Vector2 trayStart = InKnee(_tibiaImplant, _tibiaImplant.RectTrans, new Vector2(tray.xMin, tray.yMax));
            Vector2 trayLine = InKnee(_tibiaImplant, _tibiaImplant.RectTrans, new Vector2(tray.xMax, tray.yMax)) - trayStart;
            Vector2 centre = InKnee(_femurImplant, _femurImplant.Pivot, Vector2.zero);
            float radius = Vector2.Distance(centre, InKnee(_femurImplant, _femurImplant.RectTrans, new Vector2(femur.center.x, femur.yMax)));
            Vector2 axis = InKnee(_femurImplant, _flexionAxis, Vector2.zero);
            Vector2 flexed = axis + (Vector2)(Quaternion.Euler(0, 0, -flexionAngle) * (centre - axis));
            Vector2 nearest = trayStart + trayLine * Mathf.Clamp01(Vector2.Dot(flexed - trayStart, trayLine) / trayLine.sqrMagnitude);
            float side = Mathf.Sign(trayLine.x * (flexed - trayStart).y - trayLine.y * (flexed - trayStart).x);
            return side * Vector2.Distance(flexed, nearest) - radius;
        }

        // How far an implant's underside stands off its bone's cut along the implant's own up axis, in mm.
        public float GetProudness(bool femur)
        {
            Implant implant = femur ? _femurImplant : _tibiaImplant;
            Rect rect = implant.RectTrans.rect;
            Vector2 underside = InKnee(implant, implant.RectTrans, new Vector2(rect.center.x, rect.yMin));
            Vector2 up = implant.RectTrans.localRotation * Vector3.up;
            return Vector2.Dot(underside - InKnee(implant, femur ? _femurCut : _tibiaCut, Vector2.zero), up) * BarScaleMM;
        }

        // The farthest that a tip of either implant's underside stands off its bone's cut, in mm.
        public float GetMaxTipDistance()
        {
            return Mathf.Max(TipDistance(_tibiaImplant, _tibiaCut), TipDistance(_femurImplant, _femurCut)) * BarScaleMM;
        }

        private float TipDistance(Implant implant, RectTransform cut)
        {
            Rect rect = implant.RectTrans.rect;
            Vector2 seat = InKnee(implant, cut, Vector2.zero);
            Vector2 normal = cut.localRotation * Vector3.up;
            return Mathf.Max(Mathf.Abs(Vector2.Dot(InKnee(implant, implant.RectTrans, new Vector2(rect.xMin, rect.yMin)) - seat, normal)),
                Mathf.Abs(Vector2.Dot(InKnee(implant, implant.RectTrans, new Vector2(rect.xMax, rect.yMin)) - seat, normal)));
        }

        // A point of t (in t's own units) in the knee frame: the space of the bone that the implant stands on.
        private static Vector2 InKnee(Implant implant, Transform t, Vector2 point)
        {
            Vector3 p = point;
            for (; t != implant.transform.parent; t = t.parent)
            {
                p = t.localPosition + t.localRotation * Vector3.Scale(t.localScale, p);
            }
            return p;
        }
    }
}
