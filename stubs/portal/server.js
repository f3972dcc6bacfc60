// Stand-in for the company portal API that the Zentatec client calls (its ApiService calls and
// its socket.io `userStatus` event). The real portal cannot be had, so this server does the same
// work on in-memory state loaded from a JSON seed file: sign-in and device sessions, tokens,
// passwords, schedules, company and configuration, projects and tasks, work-status logs and
// attendance, activity reports, latest version and its download, online status, logout.
// Start: node stubs/portal/server.js [seed.json]   (PORT env, default 5080; base path /api)
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');
const crypto = require('crypto');
const { Server } = require('socket.io');

const seedFile = process.argv[2] || path.join(__dirname, 'data.json');
const seed = JSON.parse(fs.readFileSync(seedFile, 'utf8'));
const port = Number(process.env.PORT || 5080);

const company = seed.company;
const tz = company.timezone;
const configuration = seed.configuration;
const users = seed.users;
const projects = seed.projects;
const activity = seed.activity || [];
const tokens = new Map();   // token -> { userId, macAddress, deviceId, live }
const workStatusLogs = [];  // { userId, workStatus, actionTimestamp, userDate, ... }
const onlineStatus = {};    // userId -> status
const sessionState = {};    // userId -> rememberSession
const WORK_STATUS = ['START', 'STOP', 'BREAK'];

function log(line) { console.log(line); }

// Days are counted as whole days since 1970-01-01 of the calendar date in the company zone.
function zoneParts(ms) {
  const p = {};
  for (const x of new Intl.DateTimeFormat('en-US', { timeZone: tz, hourCycle: 'h23', year: 'numeric', month: '2-digit',
    day: '2-digit', hour: '2-digit', minute: '2-digit', second: '2-digit' }).formatToParts(new Date(ms))) p[x.type] = Number(x.value);
  return p;
}
function dayOf(sec) { const p = zoneParts(sec * 1000); return Date.UTC(p.year, p.month - 1, p.day) / 86400000; }
function today() { return dayOf(Math.floor(Date.now() / 1000)); }
function dayStart(day) {
  const utcMidnight = day * 86400000;
  const offset = ms => { const p = zoneParts(ms); return Date.UTC(p.year, p.month - 1, p.day, p.hour, p.minute, p.second) - Math.floor(ms / 1000) * 1000; };
  return Math.floor((utcMidnight - offset(utcMidnight - offset(utcMidnight))) / 1000);
}
function dayOfDateString(s) {
  const m = /^(\d{4})-(\d{2})-(\d{2})$/.exec(s || '');
  return m ? Date.UTC(+m[1], +m[2] - 1, +m[3]) / 86400000 : null;
}

// Seed tasks carry dueInDays; the stored due date is 00:00 UTC of that calendar day (the client's own convention).
for (const p of projects) for (const t of p.tasks) {
  if (t.taskDueDate === undefined) t.taskDueDate = (today() + t.dueInDays) * 86400;
  t.hasCompleted = !!t.hasCompleted;
}
for (const l of seed.workStatusLogs || []) {
  workStatusLogs.push({ userId: l.userId, workStatus: l.workStatus, actionTimestamp: dayStart(today() + l.dayOffset) + l.time });
}

function envelope(res, code, status, message, data, extra) {
  const body = JSON.stringify(Object.assign({ error: code >= 400, status, message, data }, extra || {}));
  res.writeHead(code, { 'Content-Type': 'application/json', 'Content-Length': Buffer.byteLength(body) });
  res.end(body);
}
const ok = (res, data, message = null, extra) => envelope(res, 200, 0, message, data, extra);
const fail = (res, code, status, message) => envelope(res, code, status, message, null);
const NOT_FOUND = 7, BAD_REQUEST = 8, VALIDATION_ERROR = 2, SESSION_INVALID = 1;

function bearer(req) {
  const m = /^Bearer (.+)$/.exec(req.headers.authorization || '');
  const session = m && tokens.get(m[1].trim());
  return session && session.live ? Object.assign({ token: m[1].trim() }, session) : null;
}
const userById = id => users.find(u => u.id === id);

function companyView() {
  const { id, name, timezone, configurationId, startShift, endShift, minWorkHours } = company;
  return { id, name, timezone, configurationId, startShift, endShift, minWorkHours };
}
function issueToken(user, macAddress, deviceId) {
  const token = crypto.randomBytes(24).toString('hex');
  tokens.set(token, { userId: user.id, macAddress, deviceId, live: true });
  return {
    token,
    user: {
      id: user.id, email: user.email, firstName: user.firstName, lastName: user.lastName, companyId: user.companyId,
      isActive: true, isClientActive: user.isClientActive, isAllowOfflineTask: user.isAllowOfflineTask,
      device: { loggedInDevice: { deviceId, macAddress } }, company: companyView()
    }
  };
}
function revoke(filter) {
  const revoked = [];
  for (const [t, s] of tokens) if (s.live && filter(s)) { s.live = false; revoked.push(s); }
  return revoked;
}
function taskView(t) {
  return { taskId: t.taskId, taskTitle: t.taskTitle, taskDescription: t.taskDescription ?? null, spentTime: t.spentTime,
    taskEstimate: t.taskEstimate, taskDueDate: t.taskDueDate };
}
function userProjects(userId) {
  return projects.filter(p => p.members.includes(userId))
    .map(p => ({ p, tasks: p.tasks.filter(t => t.userId === userId && !t.hasCompleted).map(taskView) }));
}
function activityFor(userId, day) {
  const offset = day - today();
  const entry = activity.find(a => a.userId === userId && a.dayOffset === offset);
  return entry ? entry.records : [];
}
function compareVersions(a, b) {
  const pa = String(a).split('.').map(Number), pb = String(b).split('.').map(Number);
  for (let i = 0; i < Math.max(pa.length, pb.length); i++) if ((pa[i] || 0) !== (pb[i] || 0)) return (pa[i] || 0) - (pb[i] || 0);
  return 0;
}
const downloadFile = () => `Dalmenix_${seed.latestVersion}.msix`;
function addTask(res, params, body, type) {
  const project = projects.find(p => p.id === params[0]);
  const user = userById(params[1]);
  if (!project || !user) return fail(res, 404, NOT_FOUND, 'Project or employee not found');
  if (type === 'offline' && !user.isAllowOfflineTask) return fail(res, 400, BAD_REQUEST, "User hasn't allowed to creating offline tasks");
  if (!body.title || !String(body.title).trim() || !Number.isInteger(body.estimate) || !Number.isInteger(body.dueDate))
    return fail(res, 400, BAD_REQUEST, 'Bad Request: title, estimate and dueDate are required');
  if (type === 'MEETING_TASK_TYPE' && projects.some(p => p.tasks.some(t => t.userId === user.id && t.type === type
      && !t.hasCompleted && Math.floor(t.taskDueDate / 86400) === Math.floor(body.dueDate / 86400))))
    return fail(res, 400, BAD_REQUEST, 'User already has meeting task');
  const task = { taskId: 'task-' + crypto.randomUUID(), taskTitle: String(body.title).trim(), taskDescription: body.description ?? null,
    spentTime: 0, taskEstimate: body.estimate, taskDueDate: body.dueDate, userId: user.id, type, hasCompleted: false };
  project.tasks.push(task);
  if (!project.members.includes(user.id)) project.members.push(user.id);
  log(`task-created ${type} task=${task.taskId} project=${project.id} user=${user.id} title=${JSON.stringify(task.taskTitle)}`);
  ok(res, Object.assign(taskView(task), { type, projectId: project.id, userId: user.id }));
}

// [method, path pattern, needs Bearer, handler(req, res, params, body, session, query)]
const routes = [
  ['POST', /^client-login-mac$/, false, (req, res, p, body) => {
    const user = users.find(u => u.email.toLowerCase() === String(body.email || '').toLowerCase());
    if (!user || user.password !== body.password) { res.writeHead(404, { 'Content-Length': 0 }); return res.end(); }
    const mac = String(body.macAddress || '');
    const force = String(body.isForceLogoutDevices).toLowerCase() === 'true';
    const others = [...tokens.values()].filter(s => s.live && s.userId === user.id && s.macAddress !== mac);
    if (others.length && !force) return fail(res, 409, VALIDATION_ERROR, 'Account already active on another device');
    for (const s of revoke(s => s.userId === user.id && s.macAddress !== mac))
      log(`force-logout user=${user.id} device=${s.deviceId} mac=${s.macAddress}`);
    revoke(s => s.userId === user.id && s.macAddress === mac);
    const data = issueToken(user, mac, crypto.randomUUID());
    log(`sign-in user=${user.id} device=${data.user.device.loggedInDevice.deviceId} mac=${mac}`);
    ok(res, data);
  }],
  ['POST', /^validate-auth$/, true, (req, res, p, body, session) => {
    if (session.userId !== body.userId) return fail(res, 401, SESSION_INVALID, 'Unauthorized');
    tokens.get(session.token).live = false;
    ok(res, issueToken(userById(session.userId), session.macAddress, session.deviceId));
  }],
  ['POST', /^reset-client-password$/, false, (req, res, p, body) => {
    const user = users.find(u => u.email.toLowerCase() === String(body.email || '').toLowerCase());
    if (!user) return fail(res, 404, NOT_FOUND, 'No account found for this email');
    user.password = 'Tmp' + crypto.randomBytes(4).toString('hex') + '!';
    user.isClientActive = true;
    log(`mail to=${user.email} temporary password=${user.password}`);
    ok(res, null, 'A temporary password has been sent to your email');
  }],
  ['PATCH', /^users\/([^/]+)\/change-client-password$/, true, (req, res, p, body, session) => {
    const user = userById(p[0]);
    if (!user || session.userId !== user.id) return fail(res, 401, SESSION_INVALID, 'Unauthorized');
    if (body.currentPassword !== user.password) return fail(res, 400, BAD_REQUEST, 'Current password is incorrect');
    if (typeof body.newPassword !== 'string' || !body.newPassword) return fail(res, 400, BAD_REQUEST, 'Bad Request: newPassword is required');
    user.password = body.newPassword;
    user.isClientActive = false;
    log(`password-changed user=${user.id}`);
    ok(res, null, 'Password changed successfully');
  }],
  ['GET', /^users\/([^/]+)\/work-schedules$/, true, (req, res, p) => {
    const user = userById(p[0]);
    if (!user) return fail(res, 404, NOT_FOUND, 'User not found');
    const s = user.workSchedule;
    if (!s) return ok(res, {}, 'No work schedules found!');
    ok(res, { workSchedule: { name: s.name, type: s.type, schedule: { shifts: s.shifts } } });
  }],
  ['GET', /^companies\/([^/]+)$/, true, (req, res, p) => {
    if (p[0] !== company.id) return fail(res, 404, NOT_FOUND, 'Company not found');
    ok(res, Object.assign(companyView(), { createdAt: company.createdAt, updatedAt: company.updatedAt }));
  }],
  ['GET', /^companies\/([^/]+)\/configurations\/([^/]+)$/, true, (req, res, p) => {
    if (p[0] !== company.id || p[1] !== configuration.id) return fail(res, 404, NOT_FOUND, 'Configuration not found');
    ok(res, configuration);
  }],
  ['GET', /^server-current-timestamp$/, false, (req, res) => {
    const timestamp = Math.floor(Date.now() / 1000);
    ok(res, { timestamp }, null, { timestamp });
  }],
  ['POST', /^users\/([^/]+)\/work-status-log$/, true, (req, res, p, body) => {
    if (!userById(p[0])) return fail(res, 404, NOT_FOUND, 'User not found');
    const items = Array.isArray(body) ? body : [body];
    const parsed = items.map(l => Object.assign({}, l, {
      userId: p[0], workStatus: typeof l.workStatus === 'number' ? WORK_STATUS[l.workStatus] : String(l.workStatus || '').toUpperCase() }));
    if (parsed.some(l => !WORK_STATUS.includes(l.workStatus) || !Number.isInteger(Number(l.actionTimestamp))))
      return fail(res, 400, BAD_REQUEST, 'Bad Request: workStatus and actionTimestamp are required');
    for (const l of parsed) {
      l.actionTimestamp = Number(l.actionTimestamp);
      workStatusLogs.push(l);
      log(`work-status-log ${l.workStatus} user=${l.userId} at=${l.actionTimestamp} userDate=${l.userDate}` +
        (l.breakReasonTitle ? ` reason=${JSON.stringify(l.breakReasonTitle)}` : ''));
    }
    ok(res, parsed);
  }],
  ['GET', /^reports\/attendance$/, true, (req, res, p, body, session, q) => {
    const from = Number(q.get('from')), to = Number(q.get('to'));
    if (!Number.isFinite(from) || !Number.isFinite(to)) return fail(res, 400, BAD_REQUEST, 'Bad Request: from and to are required');
    const userId = (q.get('filterIds') || session.userId).split(',')[0];
    const logs = workStatusLogs.filter(l => l.userId === userId && l.actionTimestamp >= from && l.actionTimestamp <= to)
      .sort((a, b) => a.actionTimestamp - b.actionTimestamp);
    const start = logs.find(l => l.workStatus === 'START');
    const stop = logs.filter(l => l.workStatus === 'STOP').pop();
    ok(res, { userAttendance: [{ userId, startWorking: start ? start.actionTimestamp : null, endWorking: stop ? stop.actionTimestamp : null,
      isHoliday: (company.holidays || []).includes(dayOf(from) - today()) }] });
  }],
  ['GET', /^users\/([^/]+)\/projects-with-tasks$/, true, (req, res, p) => {
    ok(res, userProjects(p[0]).map(({ p: pr, tasks }) => ({ projectId: pr.id, projectName: pr.name, projectCode: pr.code, tasks })));
  }],
  ['GET', /^users\/([^/]+)\/projects$/, true, (req, res, p) => {
    ok(res, userProjects(p[0]).map(({ p: pr, tasks }) => ({ id: pr.id, name: pr.name, code: pr.code, description: pr.description ?? null, tasks })));
  }],
  ['PUT', /^tasks\/([^/]+)\/update-task-spent-time$/, true, (req, res, p, body, session) => {
    const task = projects.flatMap(pr => pr.tasks).find(t => t.taskId === p[0]);
    if (!task) return fail(res, 404, NOT_FOUND, 'Task not found');
    const spent = Number(body.spentTime);
    if (typeof body.spentTime === 'boolean' || body.spentTime === null || body.spentTime === '' || !Number.isFinite(spent) || spent < 0)
      return fail(res, 400, BAD_REQUEST, 'Bad Request: spentTime must be a number');
    task.spentTime = Math.floor(spent);
    task.hasCompleted = body.hasCompleted === true || body.hasCompleted === 'true';
    log(`task-spent-time task=${task.taskId} user=${session.userId} spentTime=${task.spentTime} hasCompleted=${task.hasCompleted}`);
    ok(res, { id: 'tst-' + crypto.randomUUID(), taskId: task.taskId, userId: task.userId, spentTime: task.spentTime, hasCompleted: task.hasCompleted });
  }],
  ['POST', /^projects\/([^/]+)\/employees\/([^/]+)\/offline-tasks$/, true, (req, res, p, body) => addTask(res, p, body, 'offline')],
  ['POST', /^projects\/([^/]+)\/employees\/([^/]+)\/meeting-tasks$/, true, (req, res, p, body) => addTask(res, p, body, 'MEETING_TASK_TYPE')],
  ['GET', /^reports\/application-productivity-client-widget$/, true, (req, res, p, body, session, q) => {
    const day = dayOfDateString(q.get('from'));
    if (day === null) return fail(res, 400, BAD_REQUEST, 'Bad Request: from must be yyyy-MM-dd');
    const productivityData = (q.get('filterIds') || session.userId).split(',').filter(userById).map(userId => {
      const records = activityFor(userId, day);
      const total = records.reduce((s, r) => s + r.duration, 0);
      const applicationData = total ? ['PRODUCTIVE', 'UNPRODUCTIVE', 'NEUTRAL', 'UNRATED'].map(status => {
        const duration = records.filter(r => r.status === status).reduce((s, r) => s + r.duration, 0);
        return { status, duration, percentage: Math.round(duration / total * 10000) / 100 };
      }) : [];
      return { id: userId, applicationDailyData: applicationData.length ? [{ date: q.get('from'), applicationData }] : [] };
    });
    ok(res, { productivityData });
  }],
  ['GET', /^reports\/application-activity$/, true, (req, res, p, body, session, q) => {
    const day = dayOfDateString(q.get('from'));
    if (day === null) return fail(res, 400, BAD_REQUEST, 'Bad Request: from must be yyyy-MM-dd');
    const page = Number(q.get('page') || 0), limit = Number(q.get('limit') || 10);
    const rows = (q.get('filterIds') || session.userId).split(',').map(userById).filter(Boolean).map(u => {
      const sum = status => activityFor(u.id, day).filter(r => r.status === status).reduce((s, r) => s + r.duration, 0);
      return { user: { id: u.id, firstName: u.firstName, lastName: u.lastName },
        productiveTime: sum('PRODUCTIVE'), unproductiveTime: sum('UNPRODUCTIVE'), neutralTime: sum('NEUTRAL'), unratedTime: sum('UNRATED') };
    });
    ok(res, { dataList: rows.slice(page * limit, (page + 1) * limit), total: rows.length });
  }],
  ['GET', /^client-app-latest-version$/, true, (req, res, p, body, session, q) => {
    const current = q.get('current-version') || '0.0.0';
    ok(res, { availability: compareVersions(seed.latestVersion, current) > 0, latestVersion: seed.latestVersion,
      downloadURLs: { windows: `http://${req.headers.host}/downloads/${downloadFile()}` } });
  }],
  ['POST', /^users\/([^/]+)\/online-status$/, true, (req, res, p, body) => {
    if (!userById(p[0]) || typeof body.status !== 'string' || !body.status) return fail(res, 400, BAD_REQUEST, 'Bad Request: status is required');
    onlineStatus[p[0]] = body.status;
    log(`online-status user=${p[0]} status=${body.status}`);
    ok(res, { userId: p[0], status: body.status });
  }],
  ['POST', /^client-session-state$/, true, (req, res, p, body, session) => {
    sessionState[session.userId] = body.rememberSession === true;
    log(`session-state user=${session.userId} rememberSession=${sessionState[session.userId]}`);
    ok(res, { rememberSession: sessionState[session.userId] });
  }],
  ['POST', /^client-logout$/, true, (req, res, p, body, session) => {
    tokens.get(session.token).live = false;
    log(`logout user=${session.userId} device=${session.deviceId} mac=${body.macAddress || ''}`);
    ok(res, null, 'Logged out successfully');
  }],
];

const server = http.createServer((req, res) => {
  const url = new URL(req.url, 'http://localhost');
  res.on('finish', () => log(`${req.method} ${url.pathname} ${res.statusCode}`));
  if (req.method === 'GET' && url.pathname === '/downloads/' + downloadFile()) {
    // The package offered as the latest version: generated bytes, sent in pieces so a client sees progress.
    const size = 256 * 1024, chunk = Buffer.alloc(16 * 1024, 0x5a);
    res.writeHead(200, { 'Content-Type': 'application/octet-stream', 'Content-Length': size });
    for (let i = 0; i < size / chunk.length; i++) res.write(chunk);
    return res.end();
  }
  const sub = url.pathname.startsWith('/api/') ? url.pathname.slice(5) : null;
  const route = sub !== null && routes.find(r => r[0] === req.method && r[1].test(sub));
  const chunks = [];
  req.on('data', c => chunks.push(c));
  req.on('end', () => {
    if (!route) return fail(res, 404, NOT_FOUND, 'Not found');
    let body = {};
    const text = Buffer.concat(chunks).toString('utf8');
    try { if (text.trim()) body = JSON.parse(text); } catch { return fail(res, 400, BAD_REQUEST, 'Bad Request: body is not JSON'); }
    const session = bearer(req);
    if (route[2] && !session) return fail(res, 401, SESSION_INVALID, 'Unauthorized');
    const params = route[1].exec(sub).slice(1).map(decodeURIComponent);
    try { route[3](req, res, params, body || {}, session, url.searchParams); }
    catch (e) { log(`error ${e.message}`); if (!res.headersSent) fail(res, 500, 3, 'Internal error'); }
  });
});

const io = new Server(server, { path: '/socket.io', serveClient: false, allowEIO3: true });
io.on('connection', socket => {
  socket.on('userStatus', payload => {
    let p = payload;
    if (typeof p === 'string') { try { p = JSON.parse(p); } catch { p = {}; } }
    if (!p || !userById(p.userId) || typeof p.status !== 'string') return log(`online-status rejected via=socket`);
    onlineStatus[p.userId] = p.status;
    log(`online-status user=${p.userId} status=${p.status} via=socket`);
  });
});

server.listen(port, '127.0.0.1', () => log(`portal stand-in listening on http://127.0.0.1:${port}/api (seed ${seedFile})`));
