using rpg.game;
using rpg.gameitem;
using System.Runtime.Serialization;

namespace rpg.location
{
	[DataContract]
	public class Hero : Behavior, ITarget, IFreezer, IActor
	{
		public override BehaviorType type { get { return BehaviorType.Hero; } }
		public override bool needSave { get { return false; } }
		public override bool changed { get { return false; } }

		public rpg.gameitem.Hero hero { get; private set; }
		public float health { get { return hero.health; } }
		public float maxHealth { get { return hero.maxHealth; } }
		public bool alive { get { return health > 0; } }
		public float radius { get { return hero.radius; } }
		public bool stationary { get { return false; } }

		bool onBlock { get; set; }

		protected override void OnInit(LocationObjectParams param)
		{
			hero = me.gameItem.asHero;
		}

		public void SetOnBlock(bool onBlock)
		{
			this.onBlock = onBlock;
		}
		
		rpg.gameitem.Hero.SkillType GetSkillFromAttackParams(object attackParam)
		{
			if(attackParam is rpg.gameitem.Hero.SkillType) {
				return (rpg.gameitem.Hero.SkillType)attackParam;
			} else if(attackParam is int) {
				return (rpg.gameitem.Hero.SkillType)((int)attackParam);
			} else if(attackParam is long) {
				return (rpg.gameitem.Hero.SkillType)((int)((long)attackParam));
			} else {
				return rpg.gameitem.Hero.SkillType.None;
			}
		}

		float IFreezer.GetFreezeDuration()
		{
			var skill = hero.GetSkill(rpg.gameitem.Hero.SkillType.Freeze);
			if(skill == null) return 0;
			return skill.duration;
		}

		float ITarget.CalculateReceivedDamage(float damage, DamageType damageType, ITransformation attackerTransform, out float blockedDamage)
		{
			blockedDamage = 0;
			if(onBlock && damageType == DamageType.Hit && attackerTransform != null && GameUtils.IsDamageBlocked(me.transform, attackerTransform.position)) {
				blockedDamage = hero.fullBlock;
				damage -= blockedDamage;
				if(damage <= 0) return 0;
			}

			var aura = hero.GetSkill(rpg.gameitem.Hero.SkillType.Aura);
			if(aura != null && aura.onSkill) {
				damage = GameUtils.CalculateDamage(damage, aura.value);
			}
			return GameUtils.CalculateDamage(damage, damageType, hero.fullArmor);
		}
		
		void ITarget.OnDamage(float damage, DamageType damageType)
		{
			hero.ChangeHealth(-damage, damageType);
		}
		
		void ITarget.OnFreeze (float duration)
		{
		}
	}
}
