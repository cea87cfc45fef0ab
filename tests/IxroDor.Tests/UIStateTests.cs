using IxroDor.Player;
using UIFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace IxroDor.Tests
{
    // The state manager and its variables as the editor leaves them: states renamed, deleted or joined to a
    // controller, and enumerations saved and loaded again.
    public class UIStateTests
    {
        GameObject label;
        GameObject icon;

        public UIStateTests()
        {
            PlayerLoop.Reset();
            PlayerLoop.Loading(() =>
            {
                label = Kit.Ui("Label", Kit.Canvas("Canvas", new Vector2(1920, 1080)).transform);
                icon = Kit.Ui("Icon", label.transform);
            });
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
            image.DeleteSTate("Hover");
            pressed.BoundObject.cachedPointer = null; // not saved: found again by id after a load

            states.SetActiveState("Pressed");
            pressed.Value = Color.red;
            pressed.SetValueOnly(Color.green);

            Assert.Equal(pressed.Value, icon.GetComponent<Image>().color);
        }
    }
}
