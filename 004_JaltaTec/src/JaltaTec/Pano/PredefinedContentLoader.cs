/*
 * Loads the PredefinedContent asset from Resources and marks every pano and gallery in it as
 * predefined. It runs Setup on each gallery and raises E_OnSingleContentLoaded once per item,
 * panos first.
 */
namespace JaltaTec.Pano
{
    public static class PredefinedContentLoader
    {
        public static event System.Action<ViewableContent> E_OnSingleContentLoaded; 
        
        public static void Load()
        {
            // Any exception is swallowed, including the one raised when a missing asset leaves
            // content null; items raised before it stay delivered.
            try
            {

                PredefinedContent content = null;
                content = UnityEngine.Resources.Load<PredefinedContent>("PredefinedContent");
			
                foreach (Pano p in content.Panos)
                {
                    p.Source = ViewableSource.predefined;
                    E_OnSingleContentLoaded?.Invoke(p);
                }

                foreach (Gallery gallery in content.Galleries)
                {
                    gallery.Source = ViewableSource.predefined;
                    gallery.Setup();
                    E_OnSingleContentLoaded?.Invoke(gallery);
                }
            }
            catch (System.Exception)
            { }
        }
    }
}
