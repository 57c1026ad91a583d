using System.Collections.Generic;
using UnityEngine;

public class WRace : MonoBehaviour {
     //Container of objective checkpoints
     public List<WObjectiveTrigger> triggers;
}
