/*
 * While enabled with _animate set, gives the circle a random light color immediately and again
 * every two seconds. Disabling stops the repeat and kills its tweens.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LoadingLogoAnimation : MonoBehaviour
{
    [SerializeField] private Image _circle;
    [SerializeField] private bool _animate;

    private void OnDisable()
    {
        if (_animate)
        {
            _circle.DOKill();
            CancelInvoke(nameof(RandomizeColor));
        }
    }

    private void OnEnable()
    {
        if (_animate)
        {
            // The first repeat comes after 2 s, so the direct call below colors the circle at
            // once.
            InvokeRepeating(nameof(RandomizeColor), 2, 2);
            RandomizeColor();
        }
    }

    private void RandomizeColor()
    {
        // Each channel falls between 0.35 and 1, so colors stay fairly bright.
        _circle.color = new Color(UnityEngine.Random.Range(0.35f,1f), UnityEngine.Random.Range(0.35f,1f), UnityEngine.Random.Range(0.35f,1f));
    }
}
