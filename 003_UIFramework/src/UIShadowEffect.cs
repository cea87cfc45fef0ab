/*
 * Adds a drop shadow to a UI graphic's mesh as a vertex effect, with colour and offset taken from
 * the active UIShadowEffectState. ModifyMesh duplicates every triangle vertex: the original slots
 * become the offset, recoloured shadow, and unmodified copies are appended so the real geometry
 * follows the shadow in the stream. During transitions, shadow colour and distance are tweened
 * from a snapshot taken at transition start toward the active state's values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UIFramework {
    [AddComponentMenu("")]
    [DisallowMultipleComponent]
    public class UIShadowEffect : UIStateOwner<UIShadowEffectState>, IHideableComponent, IVertexEffect {
        [SerializeField]
        private List<UIShadowEffectState> MyStates = new List<UIShadowEffectState>();

        /// <summary>
        /// Colour and offset the shadow is actually drawn with. ModifyMesh copies them from the
        /// state when no transition is active; otherwise UpdateStateTransition writes tweened
        /// values here.
        /// </summary>
        [SerializeField]
        private Color TransitionActiveColor;
        [SerializeField]
        private Vector2 TransitionActiveDistance;
    
        /// <summary>
        /// Snapshot of the drawn colour and offset at transition start, used as the tween origin;
        /// not serialized.
        /// </summary>
        [NonSerialized]
        private Color TransitionShadowColor;
        [NonSerialized]
        private Vector2 TransitionDistance;

        protected override List<UIShadowEffectState> GetListWithMyStates() {
            return MyStates;
        }

        public override void OnBeforeTransitionStarts() {
            var activeState = GetActiveState();
            TransitionShadowColor = TransitionActiveColor;
            TransitionDistance = TransitionActiveDistance;
        }

        public override string GetComponentMenuName() {
            return "Shadow";
        }

        protected override void OnReset() {
        
        }

        /// <summary>
        /// Each vertex in [start, end) is appended unchanged, then overwritten in place by its
        /// shadow copy. Capacity is raised to twice the count beforehand so the appends do not
        /// reallocate. UIVertex.color is a Color32, so its byte alpha is divided by 255; for
        /// example, shadow alpha 0.5 on a vertex with alpha 128 gives about 0.25.
        /// </summary>
        protected void ApplyShadow(List<UIVertex> verts, Color color, int start, int end, float x, float y) {
            UIVertex vt;

            var neededCapacity = verts.Count * 2;
        
            if (verts.Capacity < neededCapacity) {
                verts.Capacity = neededCapacity;
            }

            for (int i = start; i < end; ++i) {

                vt = verts[i];
                verts.Add(vt);

                Vector3 v = vt.position;
                v.x += x;
                v.y += y;
                vt.position = v;

                var neutralizedColor = color;
                // keep shadow transparency as in original object, but using the shadow's color.
                neutralizedColor.a = neutralizedColor.a * (verts[i].color.a / 255.0f);

                vt.color = neutralizedColor;

                verts[i] = vt;
            }
        }

        public override void OnAfterTransitionStarted() {
        
        }

        /// <summary>
        /// The tweened values advance only while the UITransitionManager reports an active
        /// transition. In both cases the state is then notified through OnModifiedShadow.
        /// </summary>
        public override void UpdateStateTransition(float timeStarted, float timeLength, UITransitionTypeId transitionType) {
            var activeState = GetActiveState();
            var activeColor = activeState.ShadowColor.Value;
            var activeDistance = activeState.ShadowDistance.Value;

            // apply transition
            var transitionManager = GetComponent<UITransitionManager>();
            if (transitionManager.ActiveTransition != null) {
                var normalColor = TransitionShadowColor;
                var normalDistance = TransitionDistance;
                TransitionActiveColor = UITweening.GetValue(normalColor, activeColor, transitionType, timeStarted, timeLength);
                TransitionActiveDistance = UITweening.GetValue(normalDistance, activeDistance, transitionType, timeStarted, timeLength);
            }
            activeState.OnModifiedShadow();
        }

        /// <summary>
        /// When the shadow is disabled the mesh is left untouched. GetUIVertexStream yields a flat
        /// triangle list, so after ApplyShadow doubles it the helper is cleared and refilled as
        /// triangles.
        /// </summary>
        public void ModifyMesh(VertexHelper vh) {
            var activeState = GetActiveState();
            if (activeState.ShadowEnabled.Value == true)
            {
                var transitionManager = GetComponent<UITransitionManager>();
                if (transitionManager == null || transitionManager.ActiveTransition == null) {
                    TransitionActiveColor = activeState.ShadowColor.Value;
                    TransitionActiveDistance = activeState.ShadowDistance.Value;
                }

                var output = new List<UIVertex>();
                vh.GetUIVertexStream(output);

                ApplyShadow(output, TransitionActiveColor, 0, output.Count, TransitionActiveDistance.x, TransitionActiveDistance.y);

                vh.Clear();
                vh.AddUIVertexTriangleStream(output);
            }
        }
    }
}
