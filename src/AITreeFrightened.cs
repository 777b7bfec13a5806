/*
 * Builds a tree that walks toward a player found within detectRadius (kept until beyond
 * forgetRadius) and patrols random positions when none is held.
 */
using System.Collections.Generic;
using UnityEngine;

public class AITreeFrightened : AITree
{
    public float speed = 2f;
    public float patrolRadius = 10f;
    public float detectRadius = 10f;
    public float forgetRadius = 20f;
    public int positions = 10;
    public float minPlayerDistance = 2f;
    public LayerMask playerLayer;

    protected override AINode SetupTree()
    {

        // The selector tries the detect-then-approach sequence first and falls back to patrolling;
        // the layer mask is passed as its integer bitmask.
        AINode root = new AISelector(
            new List<AINode>
            {
                new AISequence(
                    new List<AINode>
                    {
                        new AITaskCheckObjectInRadius(transform, detectRadius, forgetRadius, (int)playerLayer, this),
                        new AITaskGoToObject(transform, speed, minPlayerDistance, this)
                    },
                    this),
                new AITaskPatrol(transform, patrolRadius, positions, speed, this)
            },
            this);

        return root;
    }
}
