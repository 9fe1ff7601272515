/*
 * Finds a route across a hex grid from a start cell to an end cell, then prices it and trims it to
 * a movement budget. getPath builds a fresh distance grid and fills it with step counts from the
 * start by sweeping columns. It then walks back from the end through the lowest-count neighbours,
 * recording each hex in path and each step's heading in directions. getCosts turns those headings
 * and the map's move costs into per-step costs and cuts the path where the budget runs out. strip
 * then drops trailing hexes that fail validForMovement with false; nodes lives only for the length
 * of one getPath call.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using System.Collections;

using System.Drawing.Imaging;



namespace EvreRa{
	public class FloodFillPath
	{

		private class Node
		{
			/// <summary>
			/// int.MaxValue marks a hex the fill has not reached and -1 a blocked one; GetPath
			/// never steps onto either.
			/// </summary>
			public int dist = int.MaxValue;
		}

		private const int Directions = 6;
		private Node[][] nodes;
		private Vector2[] normDirs;
		private Vector2[] offDirs;
		private Vector2[] headings;
		/// <summary>
		/// Running count recorded when a strip passes the end hex; later strips stop once their
		/// count exceeds it, so the fill reaches little beyond the end's distance.
		/// </summary>
		private int fastest;
		/// <summary>
		/// Cap on any step count, set to the grid diagonal: a 30 by 40 grid gives 50.
		/// </summary>
		private int maxout;
		public Vector3 desiredLocation;
		/// <summary>
		/// Hexes from start to end with Y 0. directions[k] is the heading of the step from path[k]
		/// to path[k+1], and costs[k] is the cost of arriving at path[k].
		/// </summary>
		public ArrayList path;
		public ArrayList costs;
		private ArrayList directions;

		/// <summary>
		/// The six neighbours clockwise from +Z, so direction i+3 is the reverse of i. Odd columns
		/// sit half a cell further along Z (see Map.convertToHexagons), so their diagonal
		/// neighbours are one row up from those of even columns. headings holds each direction
		/// as a unit vector in the X,Z plane.
		/// </summary>
		public FloodFillPath()
		{
			normDirs=new Vector2[]{new Vector2(0,1),new Vector2(1,0),new Vector2(1,-1),new Vector2(0,-1),new Vector2(-1,-1),new Vector2(-1,0)};
			offDirs=new Vector2[]{new Vector2(0,1),new Vector2(1,1),new Vector2(1,0),new Vector2(0,-1),new Vector2(-1,0),new Vector2(-1,1)};
			// A diagonal step goes 0.75 across and 0.5 along.
			float length=(float)Math.Sqrt(0.75f*0.75f+0.5f*0.5f);
			float x=0.75f/length;
			float z=0.5f/length;
			headings=new Vector2[]{new Vector2(0,1),new Vector2(x,z),new Vector2(x,-z),new Vector2(0,-1),new Vector2(-x,-z),new Vector2(-x,z)};
		}
		/// <summary>
		/// Last hex left in path, or Vector3.Empty when path is empty.
		/// </summary>
		public Vector3 getDestination()
		{
			if(path.Count>=1)
			{
			return (Vector3)path[path.Count-1];				
			}
			else
			{
			return Vector3.Empty;				
			}
		}

		private void fillHex(Info i, int x, int z, int c)
		{
		if(x<0)
			return;
		
		if(x>=i.width)
			return;

		if(z<0)
			return;
		
		if(z>=i.depth)
			return;
		
		if(c>nodes[x][z].dist)
			return;

		nodes[x][z].dist=c;	

		}

	private bool blocked(int xpos, int zpos)
	{
	
	// A move cost of 100 or more counts as impassable.
	if(Map.getMoveCost(xpos,zpos)>=100)
		{
		return true;
		}
		return false;

	}
		
		/// <summary>
		/// Writes counts up column xpos from zpos. While same is above zero the count holds still,
		/// because those hexes are reached by diagonal steps that also gain Z. Blocked hexes get
		/// -1, but the count carries on past them. Returns false once the count passes maxout or
		/// fastest, which also ends the caller's column sweep.
		/// </summary>
		private bool doUpStrip(Info i, int xpos,int zpos, int c, int same)
			{
			int count=c;
			for(int zz=zpos;zz<i.depth;zz++)
			{
			
			if(blocked(xpos,zz))
				{
					nodes[xpos][zz].dist=-1;
				}
				else
				{
				nodes[xpos][zz].dist=count;
				}

				if(same>0)
					{
						same--;	
					}
					else
					{
				count++;
					}

				if(xpos==i.end.X&&zz==i.end.Z)
					{
				fastest=count;
					}
				if(count>maxout) 
				{
					return false;
				}
				if(count>fastest)
				{
					return false;
				}



				}
				return true;
		}
	
		/// <summary>
		/// Mirror of doUpStrip, walking down the column toward z 0.
		/// </summary>
		private bool doDownStrip(Info i, int xpos,int zpos, int c, int same)
			{
			int count=c;
			for(int zz=zpos;zz>=0;zz--)
				{
				
			if(blocked(xpos,zz))
				{
					nodes[xpos][zz].dist=-1;
				}
				else
				{
				nodes[xpos][zz].dist=count;
				}

				if(same>0)
					{
						same--;	
					}
					else
					{
				count++;
					}

				if(xpos==i.end.X&&zz==i.end.Z)
					{
				fastest=count;
					}
				if(count>maxout) 
				{
					return false;
				}
				if(count>fastest)
				{
					return false;
				}



				}
				return true;
		}

		/// <summary>
		/// Fills four quadrants: columns to the right, then to the left, swept upward, then both
		/// again swept downward. counter adds one step per column moved. same grows after odd
		/// columns in upward sweeps and after even columns in downward ones, whose diagonals shift
		/// that way. From even column 0, column 2 gets 2 at both zpos and zpos+1.
		/// </summary>
		private void doFill(Info i,int xpos, int zpos)
		{
		

		int counter=0;
		int same=0;

		for(int xx=xpos;xx<i.width;xx++)
			{
				if(!doUpStrip(i,xx,zpos,counter,same))
				{
				break;
				}

				if(xx%2==1)
				{
				same++;	
				}

			

			counter++;	
			}
		

			// From an odd start column the up-left neighbour is one row higher, so column xpos-1
			// gets 1 at both zpos and zpos+1.
			counter=1;
			same=0;

			if(xpos%2==1)
			{
			same=1;
			}


			
			
		for(int xx=xpos-1;xx>=0;xx--)
			{
				if(!doUpStrip(i,xx,zpos,counter,same))
				{
				break;
				}

				if(xx%2==1)
				{
				same++;	
				}
			counter++;	
			}
		


		counter=0;
		same=0;

		for(int xx=xpos;xx<i.width;xx++)
			{
				if(!doDownStrip(i,xx,zpos,counter,same))
				{
				break;
				}

				if(xx%2==0)
				{
				same++;	
				}

			

			counter++;	
			}
		

			counter=1;
			same=0;

			// From an even start column the down-left neighbour is one row lower, so column xpos-1
			// gets 1 at both zpos and zpos-1.
			if(xpos%2==0)
			{
			same=1;
			}


			
			
		for(int xx=xpos-1;xx>=0;xx--)
			{
				if(!doDownStrip(i,xx,zpos,counter,same))
				{
				return;
				}

				if(xx%2==0)
				{
				same++;	
				}
			counter++;	
			}
		



		}


		private  void doHex(Info i, int x, int z,int c)
		{
			if(c>maxout)
			{
			return;
			}

		if(c>fastest)
			{
			return;
			}

		if(x==i.end.X&&z==i.end.Z)
			{
				if(c<fastest)
				{
				fastest=c;
				}
			}
		

		if(x<0)
			return;
		
		if(x>=i.width)
			return;

		if(z<0)
			return;
		
		if(z>=i.depth)
			return;
		

		if(c>=nodes[x][z].dist)
			return;

		Map.Element e=Map.GetAt(x,z);
		if(!e.validForMovement(i.obj,true))
			{
			nodes[x][z].dist=-1;
			return;
			}

		nodes[x][z].dist=c;	

		Vector2[] dirs=null;
		if(x%2==1)
		{
			dirs=offDirs;
		}
		else
		{
			dirs=normDirs;
		}

		int C=0;
		
		for(C=0;C<dirs.Length;C++)
		{
		
			doHex(i,(int)(x+dirs[C].X),(int)(z+dirs[C].Y),c+1);
			
		}

		}

		



		public bool getPath(Info i)
		{
			



			nodes = new Node[i.width][];

			for(int x=0;x<i.width;x++)
			{
				nodes[x]=new Node[i.depth];
			}

			for(int z=0;z<i.depth;z++)
			{
				for(int x=0;x<i.width;x++)
				{
				nodes[x][z]=new Node();

				}
			}
				
			int x1=(int)(i.start.X);
		int z1=(int)(i.start.Z);
		maxout=(int)(Math.Sqrt(i.width*i.width+i.depth*i.depth));
		// Each search starts with no best count, so none is left from an earlier one.
		fastest=int.MaxValue;
		doFill(i,x1,z1);



		path=new ArrayList(i.maxMove);
		directions=new ArrayList(i.maxMove);


		int endX=(int)(i.end.X);
		int endZ=(int)(i.end.Z);

		// GetPath fills path and directions, which getCosts prices and may shorten; strip runs
		// last. Both run even when no route was found.
		bool reached=GetPath(i,endX,endZ);
		
		bool outcome=getCosts(i)&&reached;

		strip(i);

		cleanUp();
		return outcome;
		
		
		
			
		}

		private void cleanUp()
		{
		// Releases the grid; the next getPath allocates one sized to its own Info.
		nodes=null;
		}

		/// <summary>
		/// Walks back from the path's end, removing hexes that fail validForMovement with false and
		/// stopping at the first that passes; if none pass, path ends empty.
		/// </summary>
		void strip(Info i)
		{
		for(int x=path.Count-1;x>=0;x--)
			{
			Vector3 v= (Vector3)path[x];
		
		Map.Element e=Map.GetAt((int)v.X,(int)v.Z);
		if(e.validForMovement(i.obj,false))
			{
			break;
			}
			path.RemoveAt(x);
			
		}


		}

		/// <summary>
		/// Builds path backwards by recursion: each call prepends its hex, then moves to the
		/// neighbour with the lowest non-negative dist, the earlier direction winning ties.
		/// </summary>
		bool GetPath(Info i, int x, int z)
			{

			path.Insert(0,new Vector3(x,0,z));

			if((int)(i.start.X)==x&&(int)(i.start.Z)==z)
			{
			return true;
			}
			

			bool offset=(x%2==1);
			
		

		Vector2[] checks=null;

		if(offset)
		{
		checks=offDirs;
		}
		else
		{
		checks=normDirs;
		}

		
		int besti=0;
		int bestx=0;
		int bestz=0;

				
				int mindist=int.MaxValue;
				int x2=0;
				int z2=0;

				int dist;
				
				for(int i1=0;i1<Directions;i1++)
					{

						 x2= x+(int)(checks[i1].X);
						 z2= z+(int)(checks[i1].Y);

						if((z2<i.depth)&&(z2>=0)&&(x2<i.width)&&(x2>=0))
						{
						dist=nodes[x2][z2].dist;
						
						if(dist>=0&&dist<mindist)
							{
								mindist=dist;
								bestx=x2;
								bestz=z2;								
								besti=i1;
							}

						}

					}
		
		// No neighbour was reached by the fill, so no route leads here: only the start hex stays.
		if(mindist==int.MaxValue)
		{
			path.Clear();
			directions.Clear();
			path.Add(new Vector3((int)(i.start.X),0,(int)(i.start.Z)));
			return false;
		}

		// The neighbour lies in direction besti from here, so the step from it to here is the
		// opposite one: besti 1 gives heading 4.
		int revi=(besti+Directions/2)%Directions;

		directions.Insert(0,headings[revi]);
		
		return GetPath(i,bestx,bestz);
			
		
		}
		/// <summary>
		/// start and end are truncated to grid cells, direction is the facing before the first
		/// step, and jumping makes every step cost 1.
		/// </summary>
		public class Info
		{

			
		public Object obj=null;
		public Vector3 start=Vector3.Empty;

		public Vector3 end=Vector3.Empty;
		public Vector2 direction=Vector2.Empty;
		public int width =0;
		public int depth=0;
		public int maxMove=0;
		public bool jumping=false;
		}
		
		/// <summary>
		/// Prices each step as a turn cost plus the destination hex's move cost, or 1 when jumping.
		/// Once the running total exceeds maxMove, it cuts path to the hexes already paid for and
		/// returns false.
		/// </summary>
		private bool getCosts(Info info)
		{
			int moveused=0;
			costs=new ArrayList(path.Count);
			costs.Add(0);
			int c=1;

		Vector2 idealDirection = info.direction;

		foreach(Vector2 dir in directions)
			{
			int cost=0;
			int walkCost=0;
			int turnCost=0;
			if(!info.jumping)
			{
			float turnAngle = Vector2.Dot(idealDirection, dir);
			turnAngle=Math.Min(1.0f, turnAngle);
			turnAngle=Math.Max(-1.0f, turnAngle);
			turnAngle = (float)(Math.Acos((double)(turnAngle)));

				// Maps the turn angle to 0–3: straight gives round(0.3)=0, about 56 degrees
				// round(1.24)=1, about 124 degrees round(2.36)=2, and reversing round(3.3)=3.
				turnAngle = (float)((turnAngle/Math.PI+.1f)*3);
				turnAngle=(float)Math.Round(turnAngle);
				turnCost =(int)turnAngle;

				cost+=turnCost;
						
					

			Vector3 v=(Vector3)path[c];
			int x=(int)(v.X);
			int z=(int)(v.Z);

				walkCost=Map.getMoveCost(x,z);
				cost+=walkCost;
		}
		else
		{

		
				cost+=1;
		}
		
			moveused+=cost;	


			if(moveused>info.maxMove)
			{
				if(c==1)
					{
						desiredLocation=(Vector3)path[c];
					}
					

				// The first step may overrun the budget if it needs no turn and maxMove is
				// positive. With maxMove 2 and a cost-5 hex straight ahead, the hex is kept, and
				// the next step cuts the path.
				if(!(c==1&&turnCost==0&&info.maxMove>0)||moveused-walkCost>info.maxMove)
				{
						path.RemoveRange(c,path.Count-c);
						return false;
				}


			}

				costs.Add(cost);
			// Each later turn is measured from the previous step's heading.
			idealDirection=dir;
			c++;
			}

			return true;
		}
		
	}
}
