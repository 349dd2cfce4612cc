namespace Engine
{
    /// <summary>
    /// One value per row of Animation.m_Anims, in table order: a value is its row index, so this
    /// list and the table must change together. Ten clips per weapon, the shotgun's three extra
    /// clips, then the mutant's four.
    /// </summary>
    public enum Anim
    {
        m4Idle, m4Walk, m4Scope, m4ScopeFire, m4Fire, m4Run, m4Reload, m4Pullout, m4Putaway, m4Malle,
        ak47Idle, ak47Walk, ak47Scope, ak47ScopeFire, ak47Fire, ak47Run, ak47Reload, ak47Pullout, ak47Putaway, ak47Malle,
        sw50Idle, sw50Walk, sw50Scope, sw50ScopeFire, sw50Fire, sw50Run, sw50Reload, sw50Pullout, sw50Putaway, sw50Malle,
        mac10Idle, mac10Walk, mac10Scope, mac10ScopeFire, mac10Fire, mac10Run, mac10Reload, mac10Pullout, mac10Putaway, mac10Malle,
        shotgunIdle, shotgunWalk, shotgunScope, shotgunScopeFire, shotgunFire, shotgunRun, shotgunReload, shotgunPullout, shotgunPutaway, shotgunMalle,
        shotgunpump, shotgunscopepump, shotguninsertshell,
        mtCowboyIdle, mtCowboyWalk, mtCowboyRun, mtCowboyAttack,

        /// <summary>The number of rows (57).</summary>
        Count,
        /// <summary>What GetAnimation returns for a name not in the table.</summary>
        Invalid,
        /// <summary>The tag of a row that has not been given its own value.</summary>
        NumOfAnimations
    }
}
