/*
 * Animates the transform's scale to one or zero with an OutCubic ease and sets Visible only when
 * the tween completes, so subscribers see the new state after the animation ends.
 */
using DG.Tweening;
using Interfaces;
using UniRx;
using UnityEngine;

namespace Abstraction
{
    public class MonoVisibilityStateScale : MonoBehaviour, IVisibilityState
    {
        [SerializeField] private float _animationTime = 0.2f;

        /// <summary>
        /// Starts false, whatever the object's initial scale is.
        /// </summary>
        public ReactiveProperty<bool> Visible = new ReactiveProperty<bool>();
        
        public void Show()
        {
            transform.DOScale(Vector3.one, _animationTime).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                Visible.Value = true;
            });
        }

        public void Hide()
        {
            transform.DOScale(Vector3.zero, _animationTime).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                Visible.Value = false;
            });
        }
    }
}
