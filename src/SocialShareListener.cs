/*
 * Defines the Shared and NotShared handlers for the outcome of a social share.
 */
using UnityEngine;
using
System;

public class SocialShareListener : MonoBehaviour {

	public void Shared (){
	}
	
	public void NotShared (){
	}
}
