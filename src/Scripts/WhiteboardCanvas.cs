/*
 * Lets a brush draw on a board. Start creates a 512×512 texture on the renderer's material and a
 * small marker cube. Draw projects a world point onto the board plane, moves the marker there,
 * maps the point into texture coordinates using the collider's size and paints a disc of pixels.
 * Start must run before Draw, because Draw uses both the texture and the cube.
 */
using UnityEngine;

public class WhiteboardCanvas : MonoBehaviour
{
    public MeshRenderer meshRenderer;
    public BoxCollider boxCollider;
    public Vector3 planeNormalInLocal;

    private Texture2D texture;
    private GameObject cube;

    void Start ()
    {
        //Setup texture
        texture = new Texture2D(512, 512);
        meshRenderer.material.mainTexture = texture;
        
        //Setup accent
        cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cube.transform.localScale = Vector3.one * 0.025f;
        cube.GetComponent<Renderer>().sharedMaterial = Materials.Accent;
        Destroy(cube.GetComponent<BoxCollider>());
    }

    public void Draw (Vector3 worldPos, Color color, int radius)
    {
        //Find board position
        var boardLocalPosition = Vector3.ProjectOnPlane(transform.InverseTransformPoint(worldPos), planeNormalInLocal);
        var boardWorldPosition = transform.TransformPoint(boardLocalPosition);

        cube.transform.position = boardWorldPosition;

        //Bounds
        float left = boxCollider.size.x * -0.5f;
        float right = boxCollider.size.x * 0.5f;
        // Bounds use only the collider size, centred on the local origin, and InverseLerp clamps
        // to 0–1. For example, width 2 and local x 0.5 give 0.75, which becomes texture x 384.
        float normalizedX = Mathf.InverseLerp(left, right, boardLocalPosition.x);

        float bottom = boxCollider.size.y * -0.5f;
        float top = boxCollider.size.y * 0.5f;
        float normalizedY = Mathf.InverseLerp(bottom, top, boardLocalPosition.y);

        //Radius
        int radiusHalf = radius/2;

        //Texture location
        Vector2Int texturePosition = new Vector2Int((int)(texture.width * normalizedX), (int)(texture.height * normalizedY));

        //Draw
        for(int y = -radiusHalf; y < radiusHalf; y++)
        {
            for(int x = -radiusHalf; x < radiusHalf; x++)
            {
                // Keeping only offsets within radiusHalf of the centre turns the square loop into
                // a disc.
                if(Mathf.Sqrt(x*x + y*y) <= radiusHalf)
                    texture.SetPixel(texturePosition.x + x, texturePosition.y + y, color);
            }
        }
        // Uploads all the SetPixel changes at once, and the edits stay invisible until this runs.
        texture.Apply();
    }
}
