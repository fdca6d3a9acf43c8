/*
 * Maps the game's master data for the plug-in through an Entity Framework Core context over a
 * SQLite file and three tables. Utils.CacheSearchName reads them for unit names, and the battle
 * record reads them for skill actions. SkillAction also turns a row and a unit's stats into a text
 * that ends with the computed damage amount.
 */
namespace PrincessStudioDefinition.Models.Db
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    using Microsoft.EntityFrameworkCore;

    using PrincessStudioDefinition.Config;
    using PrincessStudioDefinition.Models.Legacy;

    /// <summary>
    /// The game's master SQLite database, at the path that the settings name.
    /// </summary>
    public class MasterDataContext : DbContext
    {
        /// <summary>
        /// One context that both the example and Utils.CacheSearchName use.
        /// </summary>
        public static MasterDataContext Instance { get; } = new();

        public DbSet<SkillAction> SkillActions => Set<SkillAction>();
        public DbSet<UnitData> UnitData => Set<UnitData>();
        public DbSet<UnitEnemyData> UnitEnemyData => Set<UnitEnemyData>();

        /// <summary>
        /// Settings.PathOf joins the library's folder with MasterDatabase. A rooted MasterDatabase
        /// is used as it is, since Path.Combine then returns it.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder options) =>
            options.UseSqlite($"Data Source={Settings.PathOf(Settings.Current.MasterDatabase)}");
    }

    [Table("skill_action")]
    public class SkillAction
    {
        [Key, Column("action_id")] public int ActionId { get; set; }
        [Column("action_type")] public int ActionType { get; set; }
        /// <summary>
        /// Detail 1 picks atk and any other value picks magicStr. For values 100, 10 and 1.5 at
        /// level 120 and atk 800, the amount is 100 + 1200 + 1200 = 2500.
        /// </summary>
        [Column("action_detail_1")] public int ActionDetail1 { get; set; }
        [Column("action_value_1")] public double ActionValue1 { get; set; }
        [Column("action_value_2")] public double ActionValue2 { get; set; }
        [Column("action_value_3")] public double ActionValue3 { get; set; }
        [Column("description")] public string Description { get; set; } = "";

        /// <summary>
        /// The description; a damage action (type 1) adds its amount: value 1 + value 2 × level +
        /// value 3 × (atk for a physical action, detail 1 = 1; else magicStr).
        /// </summary>
        public string ToString(UnitStats stats, int level) => ActionType != 1 ? Description :
            $"{Description} {ActionValue1 + ActionValue2 * level + ActionValue3 * (ActionDetail1 == 1 ? stats.atk : stats.magicStr)}";
    }

    /// <summary>
    /// CacheSearchName reads this table before unit_enemy_data, so an id found in both gets this
    /// table's name.
    /// </summary>
    [Table("unit_data")]
    public class UnitData
    {
        [Key, Column("unit_id")] public int UnitId { get; set; }
        [Column("unit_name")] public string UnitName { get; set; } = "";
    }

    [Table("unit_enemy_data")]
    public class UnitEnemyData
    {
        [Key, Column("unit_id")] public int UnitId { get; set; }
        [Column("unit_name")] public string UnitName { get; set; } = "";
    }
}

namespace PrincessStudioDefinition.Models.Legacy
{
    public class UnitStats
    {
        public long hp, atk, def, magicStr, magicDef;
    }
}
