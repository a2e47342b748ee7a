/*
 * Half-plane hit test for a clickable: the point is mapped into the clickable's local rect space
 * and counts as a hit when its dot product with positiveDirection exceeds offset.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Computer;

public class ShoppingTriangleButtonHitBox : MonoBehaviour, IComputerClickableCustomHitBox
{
    #region Inspector Fields

    [SerializeField] private Vector2 positiveDirection;
    [SerializeField] private float offset;

    #endregion

    public bool CheckHit(ComputerClickable clickable, Vector2 point)
    {
        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(clickable.transform as RectTransform, point, clickable.Program.Computer.ContentRootCamera, out localPos);

        // With direction (1,1) and offset 0, local (3,-1) gives 2, which is a hit.
        return localPos.x * positiveDirection.x + localPos.y * positiveDirection.y > offset;
    }
}
