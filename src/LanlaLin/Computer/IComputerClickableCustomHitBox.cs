using UnityEngine;

namespace LanlaLin.Computer
{
    // A finer hit test for a clickable, asked only for points inside its rectangle.
    public interface IComputerClickableCustomHitBox
    {
        bool CheckHit(ComputerClickable clickable, Vector2 point);
    }
}
