/*
 * Builds a graph of strategic areas and routes from the map's child objects, puts a texture on the
 * map surface, tracks which team owns each area and finds routes between areas. Init must run
 * first, because it fills the area, route and name dictionaries that every lookup and search
 * reads, and it sets the map cube used by the ray test. Each route is stored under both of its end
 * areas, so the graph is undirected and lookups work out the far end themselves. GetShortestRoute
 * builds MultiStepRoute chains recursively, and MultiStepRoute sums the costs of its steps.
 */
using UnityEngine;
using System.Collections.Generic;
using ElriNex;

public class FenvizoMap : Singleton<FenvizoMap> {

    #region member vars

    public Dictionary<string, StrategicArea> areas; // all areas on the map, StrategicArea objects are children of FenvizoMap gameobject
    public Dictionary<StrategicArea, List<StrategicRoute>> routes; // all routes on the map, StrategicRoute objects are children of FenvizoMap gameobject
    public Dictionary<StrategicArea, FenvizoTeam> owners; // all areas on the map with an owner, owner can be either the Ardalean or the Chedirrean team

    /// <summary>
    /// Keyed by route GameObject name; if two routes share a name, the one enumerated later
    /// replaces the earlier.
    /// </summary>
    private Dictionary<string, StrategicRoute> routesByName;
    private GameObject mapCube;

    public int mapResourceTextureWidth;
    public int mapResourceTextureHeight;

    public string mapResourceTextureName = string.Empty;

    #endregion

    #region public methods

    public void Init() {
        areas = new Dictionary<string, StrategicArea>();
        routes = new Dictionary<StrategicArea, List<StrategicRoute>>();
        owners = new Dictionary<StrategicArea, FenvizoTeam>();
        routesByName = new Dictionary<string, StrategicRoute>();

        // get and initialize child object areas
        StrategicArea[] childAreas = GetComponentsInChildren<StrategicArea>();
        foreach (StrategicArea area in childAreas) {
            // Keyed by GameObject name, so a later child with the same name replaces the earlier
            // entry.
            areas[area.gameObject.name] = area;
            area.Init();
        }

        // get child object routes
        StrategicRoute[] childRoutes = GetComponentsInChildren<StrategicRoute>();
        foreach (StrategicRoute route in childRoutes) {
            
            // add to fromArea list
            if (!routes.ContainsKey(route.fromArea)) {
                routes[route.fromArea] = new List<StrategicRoute>();
            }
            // The route is listed under both ends, which is why GetDirectConnections and
            // GetShortestRoute must pick whichever end is not the area they started from.
            routes[route.fromArea].Add(route);

            // add to toArea list
            if (!routes.ContainsKey(route.toArea)) {
                routes[route.toArea] = new List<StrategicRoute>();
            }
            routes[route.toArea].Add(route);

            // add to name list
            routesByName[route.name] = route;
        }

        // map image creation
        Transform mapCubeTransform = transform.FindChild("MapCube");
        // Returning here leaves areas and routes filled but mapCube null, so
        // GetMapIntersectionPoint will then always return null.
        if (mapCubeTransform == null) {
            Debug.LogError("FenvizoMap::Init - MapCube gameobject not found.");
            return;
        } else {
            this.mapCube = mapCubeTransform.gameObject;
        }

        Texture2D mapResourceTexture = null;
        TextAsset textasset = Resources.Load(this.mapResourceTextureName) as TextAsset;
        if (textasset == null) {
            Debug.LogError("FenvizoMap::Init - could not load map texture data from resource file " + this.mapResourceTextureName);
            return;
        }
        // Texture2D.LoadImage decodes PNG or JPG bytes and resizes the texture to the image's own
        // size, so the width and height fields only set the initial allocation.
        mapResourceTexture = new Texture2D(this.mapResourceTextureWidth, this.mapResourceTextureHeight, GameManager.GetResourceTextureFormat(), false /* no mipmaps */);
        bool loaded = mapResourceTexture.LoadImage(textasset.bytes);
        mapResourceTexture.name = "FenvizoMap-" + mapResourceTextureName;

        // The texture is assigned before the load result is checked, so a failed decode still
        // leaves this texture on the cube, with only an error logged.
        Renderer rend = mapCube.GetComponent<Renderer>();
        rend.material.mainTexture = mapResourceTexture;

        if (!loaded) {
            Debug.LogError("FenvizoMap::Init - could not load map texture data from resource file " + this.mapResourceTextureName);
        }
    }

    public void RegisterCallbacks() {
        
        // Every menu event re-syncs the map's active state with the game manager flag.
        Dir.mm.EventCallbacks += OnMenuEvent;
    }

    // Process a menu manager event callback.
    private void OnMenuEvent(MenuManager.EventType type, MenuController menu) {
        // The event type and menu are ignored; only the flag and the current active state decide
        // whether to toggle.
        if (Dir.gm.StrategicObjectsEnabled && !gameObject.activeInHierarchy) {
            gameObject.SetActive(true);
        }
        else if (!Dir.gm.StrategicObjectsEnabled && gameObject.activeInHierarchy) {
            gameObject.SetActive(false);
        }
    }

    public Vector3? GetMapIntersectionPoint(Ray ray) {
        if (this.mapCube == null || mapCube.GetComponent<Collider>() == null) {
            Debug.LogError("FenvizoMap::GetMapIntersectionPoint - MapCube collider not found.");
            return null;
        }

        RaycastHit mapHit;
        // Only the map cube's own collider is tested, so other colliders between the camera and
        // the map never block the hit; the hit must lie within 100000 units.
        if (this.mapCube.GetComponent<Collider>().Raycast(ray, out mapHit, 100000f)) {
            return mapHit.point;
        }
        return null;
    }

    public void ObtainOwnership(StrategicArea area, FenvizoTeam team) {
        if (area == null) {
            Debug.LogError("FenvizoMap::ObtainOwnership - area parameter is null");
            return;
        }
        if (owners.ContainsKey(area) && owners[area] == team) {
            // no change
            return;
        }

        // While opposing armies are present, the area keeps its previous owner, or stays unowned.
        if (area.HasOpposingArmies(team)) {
            return;
        }

        owners[area] = team;

        // update country display with correct color to indicate ownership
        if (team == Singleton<GameManager>.Instance.teamArdalean) {
            area.SetArdaleanOwnershipColor();
        }
        else {
            area.SetChedirreanOwnershipColor();
        }
        
    }

    public StrategicArea GetArea(string name) {
        if (areas.ContainsKey(name)) {
            return areas[name];
        }
        else {
            Debug.LogError("FenvizoMap::GetArea - tried to get strategic area '" + name + "' that does not exist in our areas.");
            return null;
        }
    }

    public FenvizoTeam GetAreaOwner(StrategicArea area) {
        if (!owners.ContainsKey(area)) {
            return null;
        }
        return owners[area];
    }

    // Returns all the direct route connections (StrategicArea objects) from a the given StrategicArea.
    public StrategicArea[] GetDirectConnections(StrategicArea fromArea) {
        // An area with no routes yields null rather than an empty array, so callers must
        // null-check.
        if (!routes.ContainsKey(fromArea)) {
            Debug.LogWarning("FenvizoMap::GetDirectConnections - no connections from " + fromArea + ", return null");
            return null;
        }
        List<StrategicRoute> connections = routes[fromArea];
        StrategicArea[] connectedAreas = new StrategicArea[connections.Count];
        int i = 0;
        foreach (StrategicRoute route in connections) {
            // Example: with routes A-B and C-A stored under A, this yields [B, C]; parallel routes
            // to the same area give duplicate entries.
            if (route.fromArea != fromArea) {
                connectedAreas[i++] = route.fromArea;
            }
            else {
                connectedAreas[i++] = route.toArea;
            }
        }
        return connectedAreas;
    }

    // Returns the direct route connections (StrategicRoute object) between the given two StrategicAreas.
    public StrategicRoute GetDirectRoute(StrategicArea fromArea, StrategicArea toArea) {
        if (fromArea == null || toArea == null) {
            return null;
        }

        if (!routes.ContainsKey(fromArea)) {
            Debug.LogWarning("FenvizoMap::GetDirectConnections - no connections from " + fromArea + ", return null");
            return null;
        }
        List<StrategicRoute> connections = routes[fromArea];
        foreach (StrategicRoute route in connections) {
            // The first route touching toArea wins, so with parallel routes the list order
            // decides.
            if (route.fromArea == toArea || route.toArea == toArea) {
                return route;
            }
        }
        return null;
    }

    // Returns the cheapest route from one StrategicArea to another, found by a recursive search over the routes.
    // If an FenvizoTeam is passed, only areas with the FenvizoTeam as owner will be travelled through on the way.
    // We are using "cost" instead of "distance" here, meaning some routes (roads) are considered "faster" then other (rough terrain) routes.
    public MultiStepRoute GetShortestRoute(StrategicArea fromArea, StrategicArea toArea, FenvizoTeam team = null, float maxCost = 0f, Dictionary<StrategicArea, bool> ignoredAreas = null, Dictionary<StrategicArea, FenvizoTeam> areaOwners = null, bool debug = false) {
        // Depth-first branch-and-bound search. A maxCost of 0 means unbounded, and each route
        // found lowers maxCost to its cost, so later candidates must be no dearer.
        MultiStepRoute msr = null;

        if (areaOwners == null) {
            // Lets callers plan against a hypothetical ownership map instead of the live one.
            areaOwners = owners;
        }

        if (routes.ContainsKey(fromArea)) {

            // iterate over all routes from fromArea, checking to see if we have a way to toArea
            foreach (StrategicRoute route in routes[fromArea]) {

                // Prunes any single step already dearer than the best route found so far.
                if (maxCost == 0f || route.routeCost <= maxCost) {

                    StrategicArea area = (route.fromArea == fromArea) ? route.toArea : route.fromArea;

                    // The destination is accepted whatever its owner; the team filter below only
                    // applies to areas passed through.
                    if (area == toArea) {
                        msr = new MultiStepRoute(fromArea, toArea, route);
                        maxCost = msr.GetRouteCost();
                    }
                    else {

                        if (team != null) {
                            if (!areaOwners.ContainsKey(area) || areaOwners[area] != team) {
                                continue;
                            }
                        }

                        if (ignoredAreas != null && ignoredAreas.ContainsKey(area)) {
                            continue;
                        }
                        // Example: with maxCost 10 and a step of cost 2, the recursion may spend
                        // at most 8 more.
                        float maxCostLeft = maxCost == 0f ? 0f : maxCost - route.routeCost;
                        if (maxCost == 0f || maxCostLeft > 0f) {

                            if (ignoredAreas == null) {
                                ignoredAreas = new Dictionary<StrategicArea, bool>();
                            }
                            // Marks the current area as visited so the recursion cannot walk back
                            // through it.
                            ignoredAreas[fromArea] = true;
                            // A copy is passed down so each branch's visited marks do not leak
                            // into sibling branches. Trace: with routes A-C (10), A-B (2) and B-C
                            // (3), the direct A-C route sets maxCost to 10. A-B then recurses from
                            // B with 8 left, skips A because it is ignored, and returns B-C at
                            // cost 3, so the final route is A-B, B-C at cost 5.
                            MultiStepRoute restOfRoute = GetShortestRoute(area, toArea, team: team, maxCost: maxCostLeft, ignoredAreas: new Dictionary<StrategicArea, bool>(ignoredAreas), areaOwners: areaOwners, debug: false);
                            if (restOfRoute != null) {
                                // The recursion is bounded by the remaining budget, so this
                                // replacement is never dearer than the current best.
                                msr = new MultiStepRoute(fromArea, toArea, route, restOfRoute);
                                maxCost = msr.GetRouteCost();
                            }

                        }
                    }
                }
            }
        }

        return msr;
    }

    public StrategicRoute GetRoute(string routeName) {
        if (routesByName.ContainsKey(routeName)) {
            return routesByName[routeName];
        }
        else {
            Debug.LogWarning("FenvizoMap::GetRoute - no route with name " + routeName + ", returning null.");
            return null;
        }
    }
    #endregion

}

public class MultiStepRoute {

    public List<StrategicRoute> routeSteps = new List<StrategicRoute>();

    public StrategicArea fromArea;
    public StrategicArea toArea;
    public float extraCost = 0f; // additional cost incurred by stopping at a supply depot, for example

    private float routeCost = 0f; // cached route cost, for performance

    /// <summary>
    /// When both ends are the same area, the step is dropped and the route has no steps.
    /// </summary>
    public MultiStepRoute(StrategicArea fromArea, StrategicArea toArea, StrategicRoute firstStep) {
        this.fromArea = fromArea;
        this.toArea = toArea;
        if (fromArea!= toArea) {
            this.routeSteps.Add(firstStep);
        }
    }

    /// <summary>
    /// Concatenates firstStep with the steps of restOfRoute, in order.
    /// </summary>
    public MultiStepRoute(StrategicArea fromArea, StrategicArea toArea, StrategicRoute firstStep, MultiStepRoute restOfRoute) {
        this.fromArea = fromArea;
        this.toArea = toArea;
        this.routeSteps.Add(firstStep);

        foreach (StrategicRoute route in restOfRoute.routeSteps) {
            this.routeSteps.Add(route);
        }
    }

    public float GetRouteCost() {

        // The cached sum is used only when it is non-zero, so a zero-cost route is summed again on
        // every call; extraCost is never cached and is always added fresh.
        if (this.routeCost != 0) {
            return this.routeCost + extraCost;
        }

        if (this.fromArea == this.toArea) {
            return 0 + extraCost; // we're already there
        }

        // Example: steps costing 2 and 3 with an extraCost of 1 cache 5 and return 6.
        float cost = 0;
        foreach (StrategicRoute route in routeSteps) {
            cost += route.routeCost;
        }

        this.routeCost = cost;
        return this.routeCost + extraCost;
    }
}
