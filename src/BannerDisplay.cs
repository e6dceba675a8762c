/*
 * Empty component; attaching it adds no fields or behavior.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class BannerDisplay : MonoBehaviour
{
}
