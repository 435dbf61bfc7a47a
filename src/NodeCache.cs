/*
 * Caches nodes the client has seen in a bounded in-memory list, and queues the ones worth keeping
 * for the database, which a background thread drains slowly. Add expands a node into cache entries
 * for itself, its writeups and its author, and Insert decides which of these join the database
 * queue. GetNode and GetNodes search memory first, then the queue, then the database. Each list is
 * guarded by its own lock, and Dispose only sets a flag that makes the thread drain the queue
 * quickly and stop.
 */
using System;
using System.Collections;
using System.Threading;

namespace E2Explorer
{
	public class NodeCache : IDisposable
	{
		private E2Client client;
		private ArrayList inMemory;
		private ArrayList forDb;
		private bool isAborted;

		public NodeCache(E2Client client)
		{
			this.client = client;

			inMemory = new ArrayList();
			forDb = new ArrayList();

			// Marked as background, so the thread does not keep the process alive on exit.
			Thread thread = new Thread(Inserter);
			thread.Priority = ThreadPriority.BelowNormal;
			thread.IsBackground = true;
			thread.Start();
		}

		public void Add(NodeBase node, bool onlySaveNodesWithRep)
		{
			if (node == null)
				return;

			CachedNode cNode = new CachedNode(client, node);
			// Falls back to the node's raw Content when no document text was derived.
			if (String.IsNullOrEmpty(cNode.DocText))
				cNode.DocText = node.Content;

            if (client.Configurations != null)
            {
                // Full participation saves every node, not only those with votes, reputation or
                // experience.
                if (client.Configurations.NodeStatisticsParticipation == E2Client.NodeStatisticsParticipation.FullParticipation ||
                    client.Configurations.NodeStatisticsParticipation == E2Client.NodeStatisticsParticipation.FullParticipationPlusCrawl)
                    onlySaveNodesWithRep = false;
            }

			Insert(cNode, onlySaveNodesWithRep);

			E2Node e2Node = node as E2Node;
			if (e2Node != null)
			{
				bool noderHasCooled = false;
				foreach (WriteUp wu in e2Node.WriteUps)
				{
					// Skips the writeup matching the node itself. Every other writeup is queued
					// unfiltered only if the current user has cooled it.
					if (wu.NodeId == node.NodeId) continue;

                    noderHasCooled = false;
                    if (wu.CooledByNoders.Contains(client.User.NodeId))
                        noderHasCooled = true;

					NodeBase writeUp = wu.CreateNode();
					Insert(new CachedNode(client, writeUp), !noderHasCooled);
				}
			}

			if (!(node is User))
			{
				// Also caches the author as a user node, queued unfiltered; this is skipped when
				// the node is itself a user.
				CachedNode author = new CachedNode();
				author.AuthorId = node.Author.NodeId;
				author.NodeId = node.Author.NodeId;
				author.NodeType = "user";
				author.Title = node.Author.Title;
				Insert(author, false);
			}
		}

		private void Remove(int nodeId)
		{
			lock (inMemory)
			{
				for (int i = 0; i < inMemory.Count; i++)
				{
					if (nodeId == ((CachedNode)inMemory[i]).NodeId)
						inMemory.RemoveAt(i);
				}
			}
		}

		private void Insert(CachedNode node, bool onlySaveNodesWithRep)
		{
			lock (inMemory)
			{
				bool isFound = false;
				for (int i = 0; i < inMemory.Count; i++)
				{
					if (node.NodeId == ((CachedNode)inMemory[i]).NodeId)
					{
						// Monitor locks are reentrant, so calling Remove while holding inMemory
						// does not deadlock. Re-adding places the node at the end, which makes it
						// the newest entry.
						Remove(node.NodeId);
						// A node already in memory is queued for the database only if it carries
						// votes, reputation or experience.
						onlySaveNodesWithRep = true;
						inMemory.Add(node);
						isFound = true;
						break;
					}
				}

				if (!isFound)
					inMemory.Add(node);
			}

			int cacheSize = 1000;
			if (client.Configurations != null)
				cacheSize = client.Configurations.NodeCacheSize;

			lock (inMemory)
			{
				// Evicts from the front, where the oldest insert sits: with a size of 1000 and
				// 1001 entries, index 0 is removed.
				while (inMemory.Count > cacheSize)
					inMemory.RemoveAt(0);
			}

			if (!onlySaveNodesWithRep || node.UpVotes != 0 || node.DownVotes != 0 ||
				node.Reputation != 0 || node.Experience != 0)
			{
				lock (forDb)
				{
					for (int i = 0; i < forDb.Count; i++)
					{
						if (node.NodeId == ((CachedNode)forDb[i]).NodeId)
						{
							// A queued entry with the same id is replaced in place, so the queue
							// holds at most one entry per id.
							forDb[i] = node;
							return;
						}
					}

					forDb.Add(node);
				}
			}
		}

		public CachedNode GetNode(Int32 nodeId, Boolean insertUnknownNodes)
		{
			CachedNode node;

			lock (inMemory)
			{
				foreach (object nodeObject in inMemory)
				{
					node = (CachedNode) nodeObject;
					if (nodeId == node.NodeId)
						return node;
				}
			}

			lock (forDb)
			{
				foreach (object nodeObject in forDb)
				{
					node = (CachedNode) nodeObject;
					if (nodeId == node.NodeId)
						return node;
				}
			}

			// Misses in both lists fall through to the database, with insertUnknownNodes passed on
			// unchanged.
			return client.Database.GetNodeFromCache(nodeId, insertUnknownNodes);
		}

		public ArrayList GetNodes(string title)
		{
			return GetNodes(title, "");
		}

		public ArrayList GetNodes(string title, string type)
		{
			ArrayList nodes = new ArrayList();

			lock (inMemory)
			{
				foreach (object nodeObject in inMemory)
				{
					CachedNode node = (CachedNode) nodeObject;

					if (String.IsNullOrEmpty(type))
					{
						if (DataFormatter.IsEqual(node.Title, title) && !nodes.Contains(node))
							nodes.Add(node);
					}
					else
					{
						if (DataFormatter.IsEqual(node.Title, title) && DataFormatter.IsEqual(node.NodeType, type) &&
							!nodes.Contains(node))
							nodes.Add(node);
					}
				}
			}

			lock (forDb)
			{
				foreach (object nodeObject in forDb)
				{
					CachedNode node = (CachedNode)nodeObject;

					if (String.IsNullOrEmpty(type))
					{
						if (DataFormatter.IsEqual(node.Title, title) && !nodes.Contains(node))
							nodes.Add(node);
					}
					else
					{
						if (DataFormatter.IsEqual(node.Title, title) && DataFormatter.IsEqual(node.NodeType, type) &&
							!nodes.Contains(node))
							nodes.Add(node);
					}
				}
			}

			// Database results are merged last, skipping any already collected according to
			// Equals.
			ArrayList cachedNodes = client.Database.GetNodesFromCache(title, type);
			foreach (CachedNode node in cachedNodes)
			{
				if (!nodes.Contains(node))
					nodes.Add(node);
			}

			return nodes;
		}

		private void Inserter()
		{
			int wait = 120000; // wait 120 seconds before starting
			Thread.Sleep(wait);
			CachedNode node;
			Random r = new Random();
			// The loop keeps running after Dispose until the queue is empty.
			while (!isAborted || forDb.Count > 0)
			{
				lock (forDb)
				{
					if (forDb.Count > 0)
					{
						int index = r.Next(0, forDb.Count - 1);
						node = (CachedNode)forDb[index];
						forDb.RemoveAt(index);

						client.Database.InsertCachedNode(node);
						// The delay adapts: after an insert it shrinks sixfold, and when idle it
						// grows by a second. Starting from 120000 ms it goes to 20000, then 3333,
						// then 555, which the floor raises to 2500.
						wait /= 6;
					}
					else
						wait += 1000;
				}

				if (wait < 2500)
					wait = 2500;
				if (wait > 300000)
					wait = 300000;
				// After Dispose the wait drops to 1 ms so the remaining queue drains fast.
				if (isAborted)
					wait = 1;
				Thread.Sleep(wait);
			}
		}

		public void Dispose()
		{
			isAborted = true;
		}
	}
}
