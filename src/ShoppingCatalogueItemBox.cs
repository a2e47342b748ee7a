/*
 * Fills one catalogue entry with a product's photo, name and rating, and exposes its add button.
 */
using UnityEngine;
using UnityEngine.UI;
using LanlaLin.Computer;

public class ShoppingCatalogueItemBox : MonoBehaviour
{
    [SerializeField] private Image _photo;
    [SerializeField] private Text _nameText;
    [SerializeField] private Image _ratingBar;
    [SerializeField] private Image _ratingFill;
    [SerializeField] private Text _noRatingsText;
    [SerializeField] private ComputerClickable _addbutton;

    public ComputerClickable AddButton { get { return _addbutton; } }

    public void SetProductInfo(ShoppingProduct product)
    {
        _photo.sprite = product.Photo;
        _nameText.text = product.FullName;

        float avgRating = product.AverageRating;
        // A NaN average stands for a product with no ratings, which hides the bar and shows the
        // no-ratings text instead.
        if (!float.IsNaN(avgRating))
        {
            _ratingBar.gameObject.SetActive(true);
            _noRatingsText.gameObject.SetActive(false);
            // The average is divided by 4, so an average of 3 fills three quarters of the bar.
            _ratingFill.fillAmount = avgRating / 4f;
        }
        else
        {
            _ratingBar.gameObject.SetActive(false);
            _noRatingsText.gameObject.SetActive(true);
        }
    }
}
