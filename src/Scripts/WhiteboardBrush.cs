/*
 * Paints onto a whiteboard while this object's trigger overlaps it. Trigger enter remembers the
 * canvas, exit forgets it, and every frame Update draws at the brush position with its colour and
 * radius.
 */
using UnityEngine;

public class WhiteboardBrush : MonoBehaviour
{
    public int radius = 10;
    public Color color;

    private WhiteboardCanvas whiteboardCanvas;

    void OnTriggerEnter (Collider other)
    {
        WhiteboardCanvas canvas = other.GetComponent<WhiteboardCanvas>();
        if(canvas != null)
        {
            whiteboardCanvas = canvas;
        }
    }

    void OnTriggerExit (Collider other)
    {
        WhiteboardCanvas canvas = other.GetComponent<WhiteboardCanvas>();
        // Only leaving the current canvas clears it, so exiting a different canvas keeps drawing
        // on the one entered last.
        if(canvas == whiteboardCanvas)
        {
            whiteboardCanvas = null;
        }
    }

    void Update ()
    {
        if(whiteboardCanvas)
        {
            whiteboardCanvas.Draw(transform.position, color, radius);
        }
    }
}
