/*
 * Tests the UI state framework on a small scene built in the constructor. A label's state manager
 * holds Normal and Hidden states for its text and layout owners and controls a child icon's
 * manager. Each test switches states directly or through timed transitions advanced by
 * PlayerLoop.Run, then reads the resulting Text, RectTransform, Image and material values. Every
 * test gets a fresh PlayerLoop and objects because xUnit constructs the class anew for each one.
 * Parallel runs are turned off for the assembly since PlayerLoop and Resources.Folders are static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxroDor.Player;
using UIFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxroDor.Tests
{
    // The UI framework on objects built as a scene holds them: a label (text and layout) whose state manager
    // controls an icon's (image colour).
    public class UIFrameworkTests
    {
        GameObject label;
        GameObject icon;
        UIStateManager labelStates;

        /// <summary>
        /// Scene objects are made inside PlayerLoop.Loading, and one Frame follows, so the default
        /// states are already on the components when a test begins.
        /// </summary>
        public UIFrameworkTests()
        {
            PlayerLoop.Reset();
            GameObject canvas = null;
            PlayerLoop.Loading(() =>
            {
                canvas = Kit.Canvas("Canvas", new Vector2(1920, 1080));
                label = Kit.Ui("Label", canvas.transform, 200, 50);
                labelStates = Kit.States(label, "Normal", "Hidden");
                UIText text = Kit.Owner<UIText>(label);
                UITransformation layout = Kit.Owner<UITransformation>(label);
                // Default values are set directly. Kit.Set writes the Hidden overrides, which
                // otherwise keep the default's values.
                text.DefaultState.Text.Value = "Start";
                Kit.Set(text.GetState("Hidden").Text, "Bye");
                Kit.Set(text.GetState("Hidden").Color, Color.red);
                // With Stretch, the margins become horizontal offsets: left 10 gives offsetMin.x
                // 10, and right 20 gives offsetMax.x -20.
                layout.DefaultState.HorizontaAlignment.Value = UIHorizontaAlignmentId.Stretch;
                layout.DefaultState.MarginLeft.Value = 10f;
                layout.DefaultState.MarginRight.Value = 20f;
                Kit.Set(layout.GetState("Hidden").MarginLeft, 30f);
                Kit.Set(layout.GetState("Hidden").MarginRight, 40f);
                Kit.Set(layout.GetState("Hidden").Rotation, new Vector3(0f, 0f, 45f));

                icon = Kit.Ui("Icon", label.transform);
                UIStateManager iconStates = Kit.States(icon, "Normal", "Hidden");
                // The link goes both ways: the icon's manager names the label's as controller, and
                // the label's lists the icon's among the objects it manages.
                iconStates.Controller = labelStates;
                labelStates.StateManagedObjects.Add(iconStates);
                UIImage image = Kit.Owner<UIImage>(icon);
                Kit.Set(image.GetState("Hidden").Color, Color.blue);
            });
            PlayerLoop.Frame();
        }

        Text Text { get { return label.GetComponent<Text>(); } }
        RectTransform LabelRect { get { return (RectTransform)label.transform; } }

        [Fact]
        public void SetActiveState_AppliesTextColourLayoutAndRotationAtOnce()
        {
            Assert.Equal("Start", Text.text);
            Assert.Equal(10f, LabelRect.offsetMin.x, 3);

            // Every override of Hidden is applied in one call, including the icon's blue through
            // the controller link.
            labelStates.SetActiveStateIfNotActive("Hidden");

            Assert.Equal("Hidden", labelStates.ActiveState);
            Assert.Equal("Bye", Text.text);
            Assert.Equal(Color.red, Text.color);
            Assert.Equal(30f, LabelRect.offsetMin.x, 3);
            // The right margin of 40 shows as -40, since offsetMax counts from the right edge
            // outward.
            Assert.Equal(-40f, LabelRect.offsetMax.x, 3);
            Assert.Equal(45f, LabelRect.localRotation.eulerAngles.z, 2);
            Assert.Equal(Color.blue, icon.GetComponent<Image>().color);

            // Normal restores the unset default colour, white, and zero rotation.
            labelStates.SetActiveState("Normal");

            Assert.Equal("Start", Text.text);
            Assert.Equal(Color.white, Text.color);
            Assert.Equal(0f, LabelRect.localRotation.eulerAngles.z, 2);
        }

        [Fact]
        public void TransitionTo_EasesFromTheActiveStateToTheTargetAndFiresItsTriggers()
        {
            Kit.Transition(label, "Normal", "Hidden", 1f, 0f, UITransitionTypeId.Linear);
            Kit.Transition(icon, "Normal", "Hidden", 1f, 0f, UITransitionTypeId.Linear);
            UITransitionManager transitions = label.GetComponent<UITransitionManager>();
            int started = 0, completed = 0;
            label.AddComponent<UIEventManager>();
            label.AddComponent<UIEventTriggerTransitionStarted>().Actions.AddListener(() => started++);
            label.AddComponent<UIEventTriggerTransitionCompleted>().Actions.AddListener(() => completed++);

            // Text is not eased: "Bye" appears as soon as the transition starts, and the started
            // trigger fires once.
            transitions.TransitionTo("Hidden");

            Assert.True(transitions.IsInTransition());
            Assert.Equal("Bye", Text.text);
            Assert.Equal(1, started);
            PlayerLoop.Run(0.5f);
            Assert.False(transitions.IsFinished);
            // Halfway through a linear second, the margin is 20, midway from 10 to 30. Green goes
            // from 1 (white) to 0 (red) and reads 0.5. The icon's red, white to blue, does the
            // same.
            Assert.Equal(20f, LabelRect.offsetMin.x, 0);
            Assert.Equal(0.5f, Text.color.g, 1);
            Assert.Equal(0.5f, icon.GetComponent<Image>().color.r, 1);
            Assert.Equal(0, completed);

            // 1.1 s in total passes the one-second duration, so the end values are exact and
            // completed fires once.
            PlayerLoop.Run(0.6f);

            Assert.True(transitions.IsFinished);
            Assert.False(transitions.IsInTransition());
            Assert.Equal(30f, LabelRect.offsetMin.x, 3);
            Assert.Equal(-40f, LabelRect.offsetMax.x, 3);
            Assert.Equal(45f, LabelRect.localRotation.eulerAngles.z, 2);
            Assert.Equal(Color.red, Text.color);
            Assert.Equal(Color.blue, icon.GetComponent<Image>().color);
            Assert.Equal(1, completed);
        }

        [Fact]
        public void AControllersStateChangeReachesTheObjectsItManages()
        {
            labelStates.SetActiveState("Hidden");
            Assert.Equal("Hidden", icon.GetComponent<UIStateManager>().ActiveState);

            // No transition manager has been added yet, so the ?. skips the call on null.
            label.GetComponent<UITransitionManager>()?.AbandonTransition();
            Kit.Transition(icon, "Hidden", "Normal", 0.5f);
            Kit.Transition(label, "Hidden", "Normal", 0.5f);
            label.GetComponent<UITransitionManager>().TransitionTo("Normal");
            // Only the label is told to move. The icon follows it through the controller link and
            // ends on white.
            PlayerLoop.Run(0.6f);

            Assert.Equal("Normal", icon.GetComponent<UIStateManager>().ActiveState);
            Assert.Equal(Color.white, icon.GetComponent<Image>().color);
        }

        [Fact]
        public void LayerAlphaMultipliesIntoTheAlphaOfTheOwnersBelow()
        {
            PlayerLoop.Loading(() =>
            {
                Kit.States(label.transform.parent.gameObject, "Normal");
                Kit.Owner<UIAppearence>(label.transform.parent.gameObject);
                icon.GetComponent<UIImage>().DefaultState.ColorAlpha.Value = 0.8f;
            });

            // The 0.5 layer alpha multiplies each owner below: the icon's 0.8 becomes 0.4, and the
            // label's 1 becomes 0.5.
            label.transform.parent.GetComponent<UIAppearence>().LayerAlpha = 0.5f;

            Assert.Equal(0.4f, icon.GetComponent<Image>().color.a, 3);
            Assert.Equal(0.5f, Text.color.a, 3);
        }

        [Fact]
        public void AfterATransition_AColourChangeShowsTheStatesAlphaOnce()
        {
            Kit.Set(label.GetComponent<UIText>().GetState("Hidden").ColorAlpha, 0.5f);
            Kit.Transition(label, "Normal", "Hidden", 0.5f, 0f, UITransitionTypeId.Linear);
            label.GetComponent<UITransitionManager>().TransitionTo("Hidden");
            PlayerLoop.Run(0.6f);

            // After the transition, setting the colour must not apply the 0.5 alpha twice. The
            // combined text and renderer alpha would then read 0.25.
            label.GetComponent<UIText>().GetState("Hidden").Color.Value = Color.green;

            Assert.Equal(0.5f, Text.color.a * label.GetComponent<CanvasRenderer>().GetAlpha(), 3);
        }

        [Fact]
        public void RemovingATransitionRemovesThatPairsOnly()
        {
            UIMasterState normal = labelStates.GetState("Normal"), hidden = labelStates.GetState("Hidden");
            // The post-increment gives Pressed the counter's current value as its id and moves the
            // counter on for the next state.
            UIMasterState pressed = new UIMasterState("Pressed", labelStates.StateReferenceCounter++);
            Kit.Add<UITransitionManager>(label).CreateTransitionsForState(normal, pressed);
            Kit.Transition(label, "Normal", "Hidden", 1f);
            UITransitionManager transitions = label.GetComponent<UITransitionManager>();

            // Only the Normal–Hidden pair goes. Normal–Pressed stays, and TransitionTo("Hidden")
            // no longer starts a transition.
            transitions.RemoveTransitionsForState(normal, hidden);

            Assert.True(transitions.HasTransitionBetweenStates(normal.UniqueId, pressed.UniqueId));
            transitions.TransitionTo("Hidden");
            Assert.False(transitions.IsInTransition());
        }

        [Fact]
        public void LayoutTakenFromTheRect_KeepsItsAnchorsSideAndItsPivot()
        {
            UITransformation layout = label.GetComponent<UITransformation>();
            LabelRect.anchorMin = new Vector2(0f, 0.3f);
            LabelRect.anchorMax = new Vector2(1f, 0.3f);
            LabelRect.pivot = new Vector2(0.25f, 0.2f);

            // Reading the layout back from the rect records top vertical alignment, which moves
            // anchorMin.y to 1. Hidden keeps the custom pivot (0.25, 0.2).
            layout.SetRectTransformToActiveState();
            Assert.Equal(UIVerticalAlignmentId.Top, (UIVerticalAlignmentId)layout.DefaultState.VerticalAlignment.Value);
            Assert.Equal(1f, LabelRect.anchorMin.y);
            labelStates.SetActiveState("Hidden");
            Assert.Equal(0.25f, LabelRect.pivot.x, 3);
            Assert.Equal(0.2f, LabelRect.pivot.y, 3);

            // A pivot y of 0.3 is recorded as Custom vertical pivot.
            layout.ResetTo(Vector3.one, Vector3.zero, new Vector2(0.5f, 0.3f), new Vector2(200f, 50f), Vector2.zero, Vector2.zero,
                Vector3.zero, Vector2.zero, Vector2.zero);
            Assert.Equal(UIVerticalPivotAlignmentId.Custom, (UIVerticalPivotAlignmentId)layout.GetActiveState().VerticalPivot.Value);
        }

        [Fact]
        public void AShadowWithoutTransitionsIsDrawnAsItsStateSays()
        {
            PlayerLoop.Loading(() => Kit.Owner<UIShadowEffect>(icon));
            UIShadowEffectState state = icon.GetComponent<UIShadowEffect>().DefaultState;
            state.ShadowEnabled.Value = true;
            state.ShadowDistance.Value = new Vector2(4f, -4f);
            var mesh = new VertexHelper();
            // A single white vertex at the origin, for the shadow to copy.
            mesh.AddUIVertexTriangleStream(new List<UIVertex> { new UIVertex { color = new Color32(255, 255, 255, 255) } });

            icon.GetComponent<UIShadowEffect>().ModifyMesh(mesh);

            var drawn = new List<UIVertex>();
            mesh.GetUIVertexStream(drawn);
            // The first drawn vertex is the shadow: moved by the shadow distance and carrying the
            // shadow colour's alpha.
            Assert.Equal(new Vector3(4f, -4f, 0f), drawn[0].position);
            Assert.Equal(state.ShadowColor.Value.a, drawn[0].color.a / 255f, 2);
        }

        [Fact]
        public void GrayscaleTakesItsAmountOnItsOwnMaterial()
        {
            string folder = Path.Combine(Path.GetTempPath(), "IxroDorUIFrameworkTests");
            // Resources.Folders is static, so the temporary folder is added only for the load and
            // taken out straight after. The file's text is the shader name.
            Directory.CreateDirectory(Path.Combine(folder, "UIFrameworkEffects"));
            File.WriteAllText(Path.Combine(folder, "UIFrameworkEffects", "GrayscaleMaterial.mat"), "UI/Grayscale");
            Resources.Folders.Add(folder);
            PlayerLoop.Loading(() => Kit.Owner<UIMaterialEffects>(icon));
            UIMaterialEffectState state = icon.GetComponent<UIMaterialEffects>().DefaultState;
            state.GrayscaleAmount.Value = 0.7f;

            // Choosing the effect loads the material there and then, which is why the folder can
            // be removed before the asserts.
            state.ActiveEffectId.Value = UIMaterialEffectId.Grayscale;
            Resources.Folders.Remove(folder);

            Assert.Equal("UI/Grayscale", icon.GetComponent<Image>().material.shader.name);
            Assert.Equal(0.7f, icon.GetComponent<Image>().material.GetFloat("_EffectAmount"), 3);
            // The amount goes on the image's own material. The default material stays at 0.
            Assert.Equal(0f, icon.GetComponent<Image>().defaultMaterial.GetFloat("_EffectAmount"));
        }

        [Fact]
        public void VisibilityHidesAndShowsTheControl()
        {
            PlayerLoop.Loading(() => Kit.Owner<UIAppearence>(icon));
            UIAppearenceState state = icon.GetComponent<UIAppearence>().GetActiveState();

            state.Visibility.Value = UIVisibility.HiddenController;
            Assert.False(icon.activeSelf);

            state.Visibility.Value = UIVisibility.Visible;
            Assert.True(icon.activeSelf);
        }

        [Fact]
        public void UnknownStateName_AppliesNothingAndAnActiveStateIsNotReapplied()
        {
            // An unknown name still becomes the active state, but nothing is applied, so the text
            // keeps "Start".
            labelStates.SetActiveState("Nope");
            Assert.Equal("Nope", labelStates.ActiveState);
            Assert.Equal("Start", Text.text);

            labelStates.SetActiveState("Normal");
            Text.text = "Typed";
            // Normal is already active, so nothing is reapplied and the text typed by hand stays.
            labelStates.SetActiveStateIfNotActive("Normal");
            Assert.Equal("Typed", Text.text);
        }

        [Fact]
        public void TransitionWithADelay_WaitsBeforeItMoves_AndNoTransitionSwitchesAtOnce()
        {
            Kit.Transition(label, "Normal", "Hidden", 0.5f, 1f, UITransitionTypeId.Linear);
            UITransitionManager transitions = label.GetComponent<UITransitionManager>();

            transitions.TransitionTo("Hidden");
            // With a 1 s delay and 0.5 s duration, at 0.9 s nothing has moved yet. By 1.6 s in
            // total the move has finished.
            PlayerLoop.Run(0.9f);
            Assert.True(transitions.IsInTransition());
            Assert.Equal("Normal", labelStates.ActiveState);
            Assert.Equal(10f, LabelRect.offsetMin.x, 3);

            PlayerLoop.Run(0.7f);
            Assert.Equal("Hidden", labelStates.ActiveState);
            Assert.Equal(30f, LabelRect.offsetMin.x, 3);

            // Hidden→Normal has no transition, so the state and layout change at once.
            transitions.TransitionTo("Normal");
            Assert.Equal("Normal", labelStates.ActiveState);
            Assert.Equal(10f, LabelRect.offsetMin.x, 3);
        }

        [Fact]
        public void EveryEasingStartsAtTheStartAndEndsAtTheEnd()
        {
            foreach (UITransitionTypeId type in Enum.GetValues(typeof(UITransitionTypeId)))
            {
                // The start time is Time.time minus the elapsed time: 0 s gives the start value,
                // and 1 s or more gives the end value for every easing.
                Assert.Equal(2f, UITweening.GetValue(2f, 6f, type, Time.time, 1f), 4);
                Assert.Equal(6f, UITweening.GetValue(2f, 6f, type, Time.time - 1f, 1f), 4);
                Assert.Equal(6f, UITweening.GetValue(2f, 6f, type, Time.time - 5f, 1f), 4);
            }
            Assert.Equal(4f, UITweening.GetValue(2f, 6f, UITransitionTypeId.Linear, Time.time - 0.5f, 1f), 4);
            // Halfway through, linear gives 2 + 4 × 0.5 = 4, and quadratic ease-in gives 2 + 4 ×
            // 0.25 = 3.
            Assert.Equal(3f, UITweening.GetValue(2f, 6f, UITransitionTypeId.QuadraticEaseIn, Time.time - 0.5f, 1f), 4);
        }
    }
}
