// Stand-in for the terminal's backend, which can't be had here: the auth/player service
// (/v1/...), the cashier service (/cashier/v1/...) and the Socket.IO game server, on one port,
// plus the operator endpoints of the back office (/operator/...). State lives in memory; every
// answer is computed from what is sent. Socket payloads and acks are JSON strings; "crash"
// updates are AES-256-CBC encrypted as src/Crypto.cs decrypts them.
//
//   node stubs/server/server.js [--port 3000] [--countdown 10] [--growth 0.15] [--pause 3]
//
// countdown: seconds of betting before a flight; growth: odds = e^(growth x flight seconds);
// pause: seconds the crash is held before the next countdown.
const http = require('http');
const crypto = require('crypto');
const { Server } = require('socket.io');

const options = { port: 3000, countdown: 10, growth: 0.15, pause: 3 };
for (let i = 2; i < process.argv.length - 1; i += 2) {
  const name = process.argv[i].replace(/^--/, '');
  if (name in options) options[name] = Number(process.argv[i + 1]);
}

const KEY = crypto.createHash('sha256').update('crash-round-updates').digest();
const STARTING_WALLET = 100;
const STARTING_PLAYERS = 4;
const lastman = { _id: 'lastman-1', minStakeToWin: 1, threePlayersPercentage: 0.125, fivePlayersPercentage: 0.25, eightPlayersPercentage: 0.5 };
const freebet = { dropAmount: 5 };
// Each bet feeds every tier its share of the stake.
const jackpots = [
  { _id: 'jackpot-bronze', type: 'bronze', minDisplayAmount: 20, lowLimitAmount: 50, share: 0.05, contribution: 0 },
  { _id: 'jackpot-silver', type: 'silver', minDisplayAmount: 100, lowLimitAmount: 200, share: 0.02, contribution: 0 },
  { _id: 'jackpot-gold', type: 'gold', minDisplayAmount: 500, lowLimitAmount: 1000, share: 0.01, contribution: 0 },
];

const devices = new Map(); // hardware id -> device
const tickets = new Map(); // ticket id -> ticket
const round = { id: 0, phase: 'countdown', start: Date.now(), crashPoint: 1, odds: 1, bets: [], pastOdds: [], nextCrash: null };

const money = (x) => Math.round(x * 10000) / 10000;
const deviceById = (id) => [...devices.values()].find((d) => d.id === id);
const deviceByToken = (token) => [...devices.values()].find((d) => d.token === Number(token));
const seat = (device, tag) => device && device.players.find((p) => p.playerId === Number(tag));
const publicPlayer = (p) => ({ id: p.id, playerId: p.playerId, wallet: money(p.wallet), bonus: money(p.bonus), playLevel: p.playLevel, cashierId: p.cashierId, agentId: p.agentId, freebet: p.freebet });

function addPlayer(device, tag, wallet) {
  const player = { id: crypto.randomUUID(), playerId: tag, wallet, bonus: 0, playLevel: 1, cashierId: device.cashierId, agentId: device.agentId, freebet: false, pendingFreebet: 0 };
  device.players.push(player);
  return player;
}

function authDevice(hardwareId) {
  if (!devices.has(hardwareId)) {
    devices.set(hardwareId, {
      id: crypto.randomUUID(), cashierId: 'cashier-' + (devices.size + 1), agentId: 'agent-1', currency: 'EUR',
      registered: false, token: crypto.randomInt(100000, 1000000), setBonus: 5, players: [],
    });
  }
  const { players, ...device } = devices.get(hardwareId);
  return device;
}

// #region Rounds
function drawCrashPoint() {
  if (round.nextCrash != null) {
    const odds = round.nextCrash;
    round.nextCrash = null;
    return odds;
  }
  // About 1 in 100 rounds crashes at once; the draw is capped at 100x so that no flight runs on.
  return Math.min(100, Math.max(1, Math.floor(99 / (1 - Math.random())) / 100));
}

function startCountdown() {
  round.id += 1;
  round.phase = 'countdown';
  round.start = Date.now();
  round.crashPoint = drawCrashPoint();
  round.odds = 1;
  round.bets = [];
}

function encrypt(text) {
  const iv = crypto.randomBytes(16);
  const cipher = crypto.createCipheriv('aes-256-cbc', KEY, iv);
  return Buffer.concat([iv, cipher.update(text, 'utf8'), cipher.final()]).toString('base64');
}

// One step every 100 ms: countdown -> flight -> crash held for the pause -> a packet with
// roundWaitTime 0 -> the next countdown.
function tick() {
  const elapsed = (Date.now() - round.start) / 1000;
  let timerCountdown = 0;
  let roundWaitTime = options.countdown;
  if (round.phase === 'countdown') {
    timerCountdown = Math.max(0, options.countdown - elapsed);
    if (timerCountdown === 0) {
      round.phase = 'flight';
      round.start = Date.now();
    }
  } else if (round.phase === 'flight') {
    round.odds = Math.floor(Math.exp(options.growth * elapsed) * 100) / 100;
    if (round.odds >= round.crashPoint) {
      round.odds = round.crashPoint;
      round.phase = 'crashed';
      round.start = Date.now();
      round.pastOdds = [...round.pastOdds, round.crashPoint].slice(-16);
    }
  } else if (round.phase === 'crashed' && elapsed >= options.pause) {
    round.phase = 'reset';
    roundWaitTime = 0;
  } else if (round.phase === 'reset') {
    roundWaitTime = 0;
    startCountdown();
  }
  const crash = {
    roundId: String(round.id), timerCountdown, roundWaitTime, generatedOdds: round.crashPoint, currentOdds: round.odds,
    pastOdds: round.pastOdds, roundBets: round.bets, canPlaceBet: round.phase === 'countdown' && timerCountdown > 0,
  };
  io.emit('crash', encrypt(JSON.stringify(crash)));
}
// #endregion

// #region Game server events
function placeBet(req) {
  const device = deviceById(req.deviceId);
  const player = seat(device, req.playerId);
  const stake = Number(req.stake);
  if (!player) return { status: 'error', message: 'unknown player' };
  if (round.phase !== 'countdown' || req.roundId !== String(round.id)) return { status: 'error', message: 'bets are closed' };
  if (!(stake > 0)) return { status: 'error', message: 'bad stake' };
  const free = player.pendingFreebet > 0 && Math.abs(player.pendingFreebet - stake) < 0.0001;
  if (free) {
    player.pendingFreebet = 0;
    player.freebet = false;
  } else {
    if (player.wallet + player.bonus < stake - 0.0001) return { status: 'error', message: 'insufficient funds' };
    const fromWallet = Math.min(player.wallet, stake);
    player.wallet = money(player.wallet - fromWallet);
    player.bonus = money(player.bonus - (stake - fromWallet));
    for (const tier of jackpots) tier.contribution = money(tier.contribution + stake * tier.share);
  }
  const ticket = { id: crypto.randomUUID(), deviceId: device.id, playerId: player.playerId, stake, free, roundId: round.id, payout: 0 };
  tickets.set(ticket.id, ticket);
  round.bets.push({ playerId: String(player.playerId), stake });
  return { status: 'ok', data: { id: ticket.id, stake } };
}

function cashoutBet(req) {
  const ticket = tickets.get(req.ticketId);
  const odd = Number(req.odd);
  if (!ticket || ticket.deviceId !== req.deviceId || ticket.payout > 0) return { status: 'error', message: 'no live ticket' };
  if (ticket.roundId !== round.id || round.phase !== 'flight') return { status: 'error', message: 'not in flight' };
  if (!(odd >= 1) || odd > round.odds + 0.0001) return { status: 'error', message: 'odds not reached' };
  const player = seat(deviceById(ticket.deviceId), ticket.playerId);
  ticket.payout = money(ticket.stake * odd);
  player.wallet = money(player.wallet + ticket.payout);
  return { status: 'ok', data: { wallet: player.wallet } };
}

function createNewPlayer(req) {
  const device = deviceById(req.deviceId);
  if (!device || !device.registered || device.cashierId !== req.cashierId) return { status: 'error', message: 'unknown device' };
  const player = seat(device, req.playerId) || addPlayer(device, Number(req.playerId), 0);
  return { status: 'ok', data: publicPlayer(player) };
}

// Credits the seat its tier's share of what it won this round.
function dropLastman(req) {
  const device = deviceById(req.deviceId);
  const player = seat(device, req.playerId);
  if (!player || req.lastmanId !== lastman._id) return { status: 'error', message: 'unknown player' };
  const n = Number(req.numberOfPlayers);
  const pct = n >= 8 ? lastman.eightPlayersPercentage : n >= 5 ? lastman.fivePlayersPercentage : n >= 3 ? lastman.threePlayersPercentage : 0;
  const won = [...tickets.values()].filter((t) => t.deviceId === device.id && t.playerId === player.playerId && t.roundId === round.id)
    .reduce((sum, t) => sum + t.payout, 0);
  const amount = money(pct * won);
  player.wallet = money(player.wallet + amount);
  return { status: 'ok', data: { wallet: player.wallet, amount } };
}
// #endregion

// #region Cashier
function dropJackpot(req) {
  const tier = jackpots.find((j) => j._id === req.jackpotId);
  const device = deviceById(req.deviceId);
  const player = seat(device, req.playerId);
  const amount = Number(req.jackpotAmount);
  if (!tier || !player || !(amount > 0) || tier.contribution < amount) return { status: 'error', message: 'no drop' };
  tier.contribution = 0;
  player.wallet = money(player.wallet + amount);
  io.to(device.id).emit('drop-jackpot', JSON.stringify({ playerId: player.playerId, jackpotAmount: amount, jackpotType: tier.type }));
  return { status: 'ok' };
}
// #endregion

// #region Operator
function operator(path, req) {
  if (path === 'crash') {
    round.nextCrash = Math.max(1, Number(req.odds));
    return { nextCrash: round.nextCrash };
  }
  if (path === 'jackpot') {
    const tier = jackpots.find((j) => j.type === req.type);
    if (!tier) return null;
    tier.contribution = Number(req.contribution);
    return tier;
  }
  const device = deviceByToken(req.token);
  if (!device) return null;
  if (path === 'register') {
    if (!device.registered) {
      device.registered = true;
      for (let tag = 1; tag <= STARTING_PLAYERS; tag++) addPlayer(device, tag, STARTING_WALLET);
    }
    io.to(device.id).emit('re-auth');
    return { id: device.id, registered: true };
  }
  const player = seat(device, req.playerId);
  if (!player) return null;
  if (path === 'fund') {
    const amount = Number(req.amount);
    player.wallet = money(player.wallet + amount);
    io.to(device.id).emit('fund-player', JSON.stringify({ playerId: player.id, amount }));
  } else if (path === 'freebet') {
    const amount = Number(req.amount) || freebet.dropAmount;
    player.pendingFreebet = amount;
    if (req.flag) player.freebet = true;
    else io.to(device.id).emit('drop-freebet', JSON.stringify({ playerId: player.playerId, freebetAmount: amount }));
  } else if (path === 'player') {
    for (const key of ['wallet', 'bonus', 'playLevel']) if (req[key] !== undefined) player[key] = Number(req[key]);
  } else return null;
  return publicPlayer(player);
}
// #endregion

function route(method, url, req) {
  const path = url.split('?')[0];
  if (path === '/v1/auth/device-auth') return authDevice(req.deviceId);
  if (path === '/v1/player') {
    const device = deviceById(req.deviceId);
    return device && device.registered ? device.players.map(publicPlayer) : [];
  }
  if (path === '/cashier/v1/game/lastman') return lastman;
  if (path === '/cashier/v1/game/freebet') return freebet;
  if (path === '/cashier/v1/game/jackpot') return jackpots.map(({ _id, minDisplayAmount, lowLimitAmount }) => ({ _id, minDisplayAmount, lowLimitAmount }));
  if (path === '/cashier/v1/game/jackpot/agentContribution') return jackpots.map((j) => ({ jackpotContributions: j.contribution }));
  if (path === '/cashier/v1/game/jackpot/dropJackpot') return dropJackpot(req);
  if (path.startsWith('/operator/') && method === 'POST') return operator(path.slice('/operator/'.length), req);
  return null;
}

const server = http.createServer((request, response) => {
  const chunks = [];
  request.on('data', (chunk) => chunks.push(chunk));
  request.on('end', () => {
    let body = {};
    try {
      body = chunks.length ? JSON.parse(Buffer.concat(chunks).toString()) : {};
    } catch {
      body = {};
    }
    const answer = route(request.method, request.url, body);
    response.writeHead(answer == null ? 404 : 200, { 'Content-Type': 'application/json' });
    response.end(JSON.stringify(answer == null ? { status: 'error', message: 'not found' } : answer));
  });
});

const io = new Server(server, { allowEIO3: true });
const handlers = { placeBet, cashoutBet, createNewPlayer, dropLastman };
io.on('connection', (socket) => {
  socket.on('join', (payload) => {
    const { deviceId } = JSON.parse(payload);
    if (deviceId) socket.join(deviceId);
  });
  for (const [event, handler] of Object.entries(handlers)) {
    socket.on(event, (payload, ack) => {
      let answer;
      try {
        answer = handler(JSON.parse(payload));
      } catch (e) {
        answer = { status: 'error', message: e.message };
      }
      if (typeof ack === 'function') ack(JSON.stringify(answer));
    });
  }
});

startCountdown();
setInterval(tick, 100);
server.listen(options.port, '127.0.0.1', () => console.log(`backend stand-in on http://127.0.0.1:${options.port}`));
