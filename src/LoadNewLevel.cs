/*
 * Loads the scene named SceneToLoad whenever its animator state is entered.
 */
using UnityEngine;

public class LoadNewLevel : StateMachineBehaviour {
    public string SceneToLoad;
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Application.LoadLevel(SceneToLoad);
    }
}
