/*
 * Review record: reviewer ID, integer star rating and free-text comments.
 */
using System;

[Serializable]
public class ShoppingProductReview
{
    public const int MAX_STARS = 4;

    public string CustomerID;
    public int Rating;
    public string Comments;
}
