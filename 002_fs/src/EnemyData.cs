/*
 * Declares the enemy data types. EnemyData adds no saved state of its own and passes serialization
 * straight to the NPC and AI layers. Each subclass is built from its matching info type and only
 * adds typed accessors for its info and its scene entity. Because these accessors cast with `as`,
 * they return null when the stored info or entity is of another type.
 */
namespace fs
{
    public class EnemyData : NPCData
    {
        public EnemyData(EnemyInfo info) : base(info)
        {
            
        }

        /// <summary>
        /// Only forwards to the base, so an enemy saves exactly what an NPC saves.
        /// </summary>
        public override Value Serialize()
        {           
            return base.Serialize();
        }

        public override bool Deserialize(Value value)
        {
            return base.Deserialize(value);
        }

        public EnemyInfo enemyInfo
        {
            get { return entityInfo as EnemyInfo; }
        }

        public Enemy enemy
        {
            get { return entity as Enemy; }
        }
    }

    /// <summary>
    /// Like the sibling classes below, this type has no fields; the constructor's info type is the
    /// only thing that sets its stats.
    /// </summary>
    public class GauntData : EnemyData
    {
        public GauntData(GauntInfo info) : base(info)
        {
        }

        public GauntInfo gauntInfo
        {
            // Returns null if the entity info is not a GauntInfo.
            get { return entityInfo as GauntInfo; }
        }

        public Gaunt gaunt
        {
            get { return entity as Gaunt; }
        }
    }

    public class PiercerData : EnemyData
    {
        public PiercerData(PiercerInfo info) : base(info)
        {
        }

        public PiercerInfo piercerInfo
        {
            get { return entityInfo as PiercerInfo; }
        }

        public Piercer piercer
        {
            get { return entity as Piercer; }
        }
    }
    
    public class JackalJumperData : EnemyData
    {
        public JackalJumperData(JackalJumperInfo info) : base(info)
        {
        }

        public JackalJumperInfo jackalJumperInfo
        {
            get { return entityInfo as JackalJumperInfo; }
        }

        public JackalJumper jackalJumper
        {
            get { return entity as JackalJumper; }
        }
    }
    
    public class HatefulData : EnemyData
    {
        public HatefulData(HatefulInfo info) : base(info)
        {
        }

        public HatefulInfo hatefulInfo
        {
            get { return entityInfo as HatefulInfo; }
        }

        public Hateful hateful
        {
            get { return entity as Hateful; }
        }
    }

    public class StepDaughterData : EnemyData
    {
        public StepDaughterData(StepDaughterInfo info) : base(info)
        {
        }

        public StepDaughterInfo stepDaughterInfo
        {
            get { return entityInfo as StepDaughterInfo; }
        }

        public StepDaughter stepDaughter
        {
            get { return entity as StepDaughter; }
        }
    }

    public class SpineCruncherData : EnemyData
    {
        public SpineCruncherData(SpineCruncherInfo info) : base(info)
        {
        }

        public SpineCruncherInfo spineCruncherInfo
        {
            get { return entityInfo as SpineCruncherInfo; }
        }

        public SpineCruncher spineCruncher
        {
            get { return entity as SpineCruncher; }
        }
    }

    public class WidowData : EnemyData
    {
        public WidowData(WidowInfo info) : base(info)
        {
        }

        public WidowInfo widowInfo
        {
            get { return entityInfo as WidowInfo; }
        }

        public Widow widow
        {
            get { return entity as Widow; }
        }
    }
}
