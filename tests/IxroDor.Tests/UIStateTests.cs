using System;
using System.Reflection;
using IxroDor.Player;
using UIFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace IxroDor.Tests
{
    // An enum of another assembly than the UI framework's, as a project's own enums are.
    public enum Side { Left, Right }

    // The state manager and its variables as the editor leaves them: states deleted or joined to a
    // controller, and enumerations saved and loaded again.
    public class UIStateTests
    {
        GameObject label;
        GameObject icon;

        public UIStateTests()
        {
            // Each test starts from an empty loop with a fresh canvas, label and icon.
            PlayerLoop.Reset();
            PlayerLoop.Loading(() =>
            {
                label = Kit.Ui("Label", Kit.Canvas("Canvas", new Vector2(1920, 1080)).transform);
                icon = Kit.Ui("Icon", label.transform);
            });
        }

        /// <summary>
        /// This reads the enumeration's private saved fields by reflection, as the serializer sees
        /// them.
        /// </summary>
        static FieldInfo Field(string name)
        {
            return typeof(UIStateEnumeration).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        }

        // As Unity loads a saved enumeration: its names alone (a field of type Enum is not saved), then the callback.
        static UIStateEnumeration Load(string type, string defaultName, string name)
        {
            var loaded = new UIStateEnumeration();
            Field("_DefaultType").SetValue(loaded, type);
            Field("_DefaultValue").SetValue(loaded, defaultName);
            Field("EnumValue").SetValue(loaded, name);
            // Only the type name and the value names are set before this call, so the callback
            // alone must rebuild Value.
            loaded.OnAfterDeserialize();
            return loaded;
        }

        [Fact]
        public void AnEnumerationOfAnotherAssemblysEnum_ComesBackAfterALoad()
        {
            var saved = new UIStateEnumeration();
            saved.SetDefaultEnum(typeof(Side), Side.Right);

            // The type name comes from what SetDefaultEnum saved, so an enum outside the
            // framework's assembly must be found again by that name.
            Assert.Equal((Enum)Side.Right, Load((string)Field("_DefaultType").GetValue(saved), "Right", "Right").Value);
        }

        [Fact]
        public void AnEnumerationWhoseSavedNameIsGone_LoadsItsDefault()
        {
            // "Gone" is no member of UIVisibility, so the default name "Visible" is used.
            Assert.Equal((Enum)UIVisibility.Visible, Load("UIFramework.UIVisibility", "Visible", "Gone").Value);
        }

        [Fact]
        public void AVariableBoundToADeletedStatesVariable_KeepsItsOwnValueAfterALoad()
        {
            UIStateManager states = null;
            UIImage image = null;
            PlayerLoop.Loading(() =>
            {
                states = Kit.States(icon, "Normal", "Hover", "Pressed");
                image = Kit.Owner<UIImage>(icon);
            });
            UIStateColor pressed = image.GetState("Pressed").Color;
            pressed.Bind(image.GetState("Hover").Color, image);
            image.DeleteState("Hover");
            pressed.BoundObject.cachedPointer = null; // not saved: found again by id after a load

            states.SetActiveState("Pressed");
            // The image must show what the variable itself holds, not anything of the deleted
            // Hover state.
            pressed.Value = Color.red;
            pressed.SetValueOnly(Color.green);

            Assert.Equal(pressed.Value, icon.GetComponent<Image>().color);
        }

        [Fact]
        public void JoiningAControllerWithAStateNamedAsTheLocalDefault_CopiesItsStates()
        {
            UIStateManager controller = Kit.States(label, "Idle", "Normal");
            UIStateManager iconStates = Kit.States(icon, "Normal");

            iconStates.ChangeStateManagerTo(controller);

            Assert.Equal(new[] { "Idle", "Normal" }, iconStates.GetAllStates(false));
            // The icon's own Normal state takes the controller's id, so the two managers refer to
            // the same state.
            Assert.Equal(controller.States[1].UniqueId, iconStates.States[1].UniqueId);
        }
    }
}
