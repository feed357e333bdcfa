/*
 * Market choices: GooglePlay is 0 and AmazonAppstore is 1.
 */
using UnityEngine;


public enum UniRateMarketType {
	GooglePlay,
	AmazonAppstore
}
