using UnityEngine;
using System.Collections.Generic;

// Allow AI to navigate towards places of interest designated by the players' moves.
// Place markers where player fires, weapons are dropped etc.
// Also, since all soldiers will share the *same* markers, they can change their plans based on future markers if
// desired.
class PointOfInterest
{
    public PointOfInterest(Vector3 position)
    {
        this.position = position;
        timeAdded = Time.time;
        score = 1.0f;
    }

    public Vector3 position;
    public float timeAdded;
    public float score;
}

class PointsOfInterest
{
    static Dictionary<FenvizoTeam, List<PointOfInterest>> pointsOfInterest = new Dictionary<FenvizoTeam, List<PointOfInterest>>();
    public static float minDistanceBetweenPoints = 10.0f;
    public static float pointLifeTime = 15.0f; // In seconds

    public static PointOfInterest GetClosest(FenvizoTeam team, Vector3 position)
    {
        float minDist = 0.0f;
        PointOfInterest closestPoint = null;

        if(!pointsOfInterest.ContainsKey(team))
        {
            pointsOfInterest[team] = new List<PointOfInterest>();
        }

        var pointList = pointsOfInterest[team];
        // Expired points are removed after the loop, since removing from a list during foreach
        // throws.
        List<PointOfInterest> toBeRemovedList = null;

        // A point exactly pointLifeTime old is kept; only strictly older ones are purged.
        foreach(var p in pointList)
        {
            // Purge old points of interest first.
            if(Time.time - p.timeAdded > pointLifeTime)
            {
                if (toBeRemovedList == null)
                    toBeRemovedList = new List<PointOfInterest>();

                toBeRemovedList.Add(p);
                continue;
            }

            if(closestPoint == null)
            {
                closestPoint = p;
                // Squared distances rank the same and avoid a square root.
                minDist = (p.position - position).sqrMagnitude;
            }
            else
            {
                var testDist = (p.position - position).sqrMagnitude;
                if(testDist < minDist)
                {
                    closestPoint = p;
                    minDist = testDist;
                }
            }
        }

        // Clean up.
        if (toBeRemovedList != null)
        {
            foreach (var p in toBeRemovedList)
            {
                pointList.Remove(p);
            }
        }

        // Null when the team has no live points, including when all just expired.
        return closestPoint;
    }
    public static void Clear()
    {
        pointsOfInterest.Clear();
    }

    public static void Add(FenvizoTeam team, Vector3 position)
    {
        var closest = GetClosest(team, position);

        // If close enough to an existing point, just update the score of the old one.
        if(closest != null)
        {
            // True distance: a shot 8 units away merges, one 12 away adds a point.
            if((closest.position - position).magnitude < minDistanceBetweenPoints)
            {
                closest.timeAdded = Time.time; // Refresh timeout.
                closest.score += 1.0f;
                // Moving to the newest position lets a merged point follow repeated activity.
                closest.position = position;
                return;
            }
        }

        // Add a new point of interest.
        pointsOfInterest[team].Add(new PointOfInterest(position));
    }
}
