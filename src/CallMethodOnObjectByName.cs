using UnityEngine;
using System;

/// <summary>
/// Animator state hook that calls a method by reflection on entering the state.
/// </summary>
public class CallMethodOnObjectByName : StateMachineBehaviour
{
    /// <summary>
    /// Tag of object to find.
    /// </summary>
    public string ObjectTag;

    /// <summary>
    /// Fully qualified name of class that the method is in.
    /// </summary>
    public string ComponentTypeName;

    /// <summary>
    /// Method to call.
    /// </summary>
    public string MethodName;

    /// <summary>
    /// Arguments of the method.
    /// </summary>
    public object[] MethodArgs;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Type.GetType needs an assembly-qualified name for types outside this assembly.
        var type = Type.GetType(ComponentTypeName);
        var gameObject = GameObject.FindGameObjectWithTag(ObjectTag);
        var component = gameObject.GetComponent(type);
        // The first public method with this name is taken; overloads cause an ambiguity exception.
        var methodInfo = component.GetType().GetMethod(MethodName);
        methodInfo.Invoke(component, MethodArgs);
    }
}
