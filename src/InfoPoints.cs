using System;

/// <summary>
/// Information Point
/// </summary>
[Serializable]
public class InfoPoints
{
    public string infoPointsPath;
    public int indexInListInfoPoint;
}
