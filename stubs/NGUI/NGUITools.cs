// Replacement of NGUI's NGUITools helpers: only the destroy call the game makes.
public static class NGUITools
{
    public static void DestroyImmediate(UnityEngine.Object obj)
    {
        if (obj != null)
        {
            UnityEngine.Object.DestroyImmediate(obj);
        }
    }
}
