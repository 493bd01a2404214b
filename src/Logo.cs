/*
 * When _animate is set, fills the animatable curve image from 0 to 1 over 0.5 s, restarting
 * forever. Its color is re-randomized on every second completed loop. Disabling the object kills
 * that infinite tween.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Logo : MonoBehaviour
{
    [SerializeField] private Image _logo;
    [SerializeField] private Image _curve;
    [SerializeField] private Image _animatableCurve;

    [SerializeField] private bool _animate;

    private void OnDisable()
    {
        if (_animate)
        {
            // The loop is set to repeat indefinitely, so it does not end on its own.
            _animatableCurve.DOKill();
        }
    }

    private void OnEnable()
    {
        if (_animate)
        {
            RandomizeColor();
            _animatableCurve.enabled = true;
            _animatableCurve.fillAmount = 0;
            // Toggles on each completed loop. Loop 1 sets it true, loop 2 recolors and resets it,
            // so the color changes once per second.
            bool changeStep = false;
            _animatableCurve.DOFillAmount(1, 0.5f).SetLoops(-1, LoopType.Restart).OnStepComplete(() =>
            {
                if (changeStep)
                {
                    RandomizeColor();
                    changeStep = false;
                }
                else
                {
                    changeStep = true;
                }
            });
        }
            
    }

    private void RandomizeColor()
    {
        _animatableCurve.color = new Color(UnityEngine.Random.Range(0.35f,1f), UnityEngine.Random.Range(0.35f,1f), UnityEngine.Random.Range(0.35f,1f));
    }
}
