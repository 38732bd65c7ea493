using System.Globalization;
using UnityEngine.UI;

public class Views : Singleton<Views>
{
    public Text surfaceText;

    // Shows the free floor surface in m²
    public void FloorSurfaceUpdated()
    {
        surfaceText.text = FloorVisualizer.instance.GetSurfaceAmount().ToString("0.00", CultureInfo.InvariantCulture) + " m²";
    }
}
