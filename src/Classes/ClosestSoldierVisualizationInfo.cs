/*
 * Holds one soldier chosen as closest for visualization: its squared distance, its screen position
 * and the game time it was created. inactivatedTime starts at -1.
 */
using UnityEngine;

internal class ClosestSoldierVisualizationInfo {

    public FenvizoSoldier soldier;
    public Vector2 visualizationScreenPos;
    public float distanceSq;
    public float activatedTime;
    public float inactivatedTime = -1f;

    public ClosestSoldierVisualizationInfo(FenvizoSoldier soldier, float distanceSq, Vector2 screenpos) {
        this.activatedTime = Time.time;
        this.soldier = soldier;
        this.distanceSq = distanceSq;
        this.visualizationScreenPos = screenpos;
    }
}
