/*
 * Declares three event interfaces extending ZionEventInterface: one shows a named modal dialog,
 * one reads an integer value with its maximum, and one opens a URL reference. Enums for layout
 * alignment, rotation and long-press actions follow.
 */
namespace Elbevan.Zion {
    public interface ZionShowModalEventInterface : ZionEventInterface {
        void ShowModalEventPresentDialog(string whichDialog);
    }

    public interface ZionIntValueChangeEventInterface : ZionEventInterface {
        int IntValueChangeEventGetValue();
        int IntValueChangeEventGetMax();
    }

    public interface ZionOpenUrlEventInterface : ZionEventInterface {
        void OpenUrlEventOpenUrl(string urlRef);
    }

    public enum LayoutAlignment {
        LEFT,
        CENTER,
        RIGHT
    }

    public enum LayoutRotation {
        PARENT,
        WORLD,
        ARC
    }

    public enum LongPressAction {
        Nothing,
        Back,
        Reorient
    }
}
