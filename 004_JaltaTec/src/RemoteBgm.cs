/// <summary>
/// Serializable background-track settings; ContentId and Timestamp read and write the nested
/// Content object, so it must be set first. LoopCount defaults to -1 and PlayEarly to false.
/// </summary>
[System.Serializable]
public class RemoteBgm : RemoteObject
{
       public ContentInfo Content;
       public string ContentId { get => Content.Id; set => Content.Id = value; }                           // Treated as file name
       public string Timestamp { get => Content.Timestamp; set => Content.Timestamp = value; }
       public float Volume { get; set; }
       public float FadeDuration { get; set; }
       public bool PlayEarly { get; set; } = false;
       public int LoopCount { get { return m_loopCount; } set { m_loopCount = value; } }
       private int m_loopCount = -1;
}
