namespace Engine
{
    /// <summary>
    /// The mutant skeleton's bones that carry hit boxes; each value is the bone's index, which
    /// Ragdoll.hitBoneMapping turns into a ragdoll body and Bot.AddHit into a damage share.
    /// </summary>
    public enum PhysicsBoneMap
    {
        cog = 0,
        leg_left = 1,
        knee_left = 2,
        foot_left = 3,
        leg_right = 4,
        knee_right = 5,
        foot_right = 6,
        spine_a = 7,
        spine_b = 8,
        arm_left = 9,
        elbow_left = 10,
        hand_left = 11,
        arm_right = 12,
        elbow_right = 13,
        hand_right = 14,
        neck = 15,
        head = 16
    }
}
