public partial class PageScrollingButton
{
    /// <summary>
    /// The tweener the class requires on the same object, looked up on first use like Button.
    /// </summary>
    private ActivatableTweener ButtonTweener
    {
        get
        {
            if (m_buttonTweener == null)
                m_buttonTweener = GetComponent<ActivatableTweener>();

            return m_buttonTweener;
        }
    }
}
