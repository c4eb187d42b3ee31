/*
 * Tiles the WallPaper sprite across the rectangle from TopLeft to BottomRight when enabled,
 * parenting each copy under Clones and then hiding the template.
 */
using UnityEngine;

public class WallPaperRepeat : MonoBehaviour
{
    public GameObject WallPaper;
    public Transform Clones;
    public Transform TopLeft;
    public Transform BottomRight;

    void OnEnable()
    {
        float originalX = TopLeft.position.x;
        int numberX, numberY;
        // Counts round up so the tiles cover the whole area. A width of 10 with a 3-wide sprite
        // gives 4 columns.
        numberX = Mathf.Abs(Mathf.CeilToInt((BottomRight.position.x - TopLeft.position.x)
            / WallPaper.GetComponent<SpriteRenderer>().sprite.bounds.size.x));
        numberY = Mathf.Abs(Mathf.CeilToInt((TopLeft.position.y - BottomRight.position.y)
            / WallPaper.GetComponent<SpriteRenderer>().sprite.bounds.size.y));

        // This is TopLeft itself, so the loops move that transform. Each tile is stepped in by
        // half its size so it is centered in its cell, and each row returns to originalX.
        Transform generatePoint = TopLeft;
        for (int i = 0; i < numberY; ++i)
        {
            generatePoint.Translate(0, -WallPaper.GetComponent<SpriteRenderer>().sprite.bounds.extents.y, 0);
            for (int j = 0; j < numberX; ++j)
            {
                generatePoint.Translate(WallPaper.GetComponent<SpriteRenderer>().sprite.bounds.extents.x, 0, 0);
                GameObject clone = Object.Instantiate(WallPaper, generatePoint.position, generatePoint.rotation);
                clone.transform.parent = Clones;
                generatePoint.Translate(WallPaper.GetComponent<SpriteRenderer>().sprite.bounds.extents.x,0,0);
            }
            generatePoint.Translate(0, -WallPaper.GetComponent<SpriteRenderer>().sprite.bounds.extents.y, 0);
            generatePoint.position = new Vector3(originalX, generatePoint.position.y, generatePoint.position.z);
        }
        WallPaper.SetActive(false);
    }

}
