/*
 * Plain data record: a soldier count, source and target areas, a reward and status flags.
 */
using UnityEngine;
using System;

public class AttackPlan
{
    public StrategicArea fromArea;
    public StrategicArea toArea;
    public int soldiers;

    public float reward;

    public bool executed;

    public Nullable<int> obsoleteDay;
    public int obsoleteKeepDays;
}
