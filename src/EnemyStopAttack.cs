/*
 * Animator state behaviour with no overrides; attaching it to a state adds no behaviour.
 */
using UnityEngine;
using Beebyte.Obfuscator;


public class EnemyStopAttack : StateMachineBehaviour
{

}
