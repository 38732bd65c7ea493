public interface FocusGrabber
{
    void OnFocusLost();
}

// One grabber at a time holds the focus
public class FocusManager : Singleton<FocusManager>
{
    FocusGrabber holder;

    // With from: only when from holds the focus (a grabber releasing its own focus)
    public void SetFocus(FocusGrabber grabber, FocusGrabber from = null)
    {
        if (from != null && holder != from)
            return;

        // Move the focus first, then tell the earlier holder
        var previous = holder;
        holder = grabber;
        if (previous != null && previous != grabber && previous != from)
            previous.OnFocusLost();
    }

    public bool FocusAvailable()
    {
        return holder == null;
    }

    public bool HasFocus(FocusGrabber grabber)
    {
        return holder == grabber;
    }
}
