/*
 * A TutorialMessage subclass that adds no members of its own.
 */
namespace IxroDor.Pka
{
    public class InteractiveTutorialMessage : TutorialMessage
    {
    }
}
