/*
 * Attaches a BrandsTag value to a GameObject for other code to read.
 */
using UnityEngine;
public class BrandTag : MonoBehaviour
{
    public BrandsTag Tag;
}
