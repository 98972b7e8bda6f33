-- The server's SQLite schema, created on first use. Tenant-wide rows carry a tenant id: the
-- current user's id when multitenancy is on, else 0.
CREATE TABLE IF NOT EXISTS users (
    user_id INTEGER PRIMARY KEY AUTOINCREMENT,
    user_type TEXT NOT NULL,
    user_key TEXT NOT NULL,
    username TEXT NOT NULL,
    display_name TEXT NOT NULL DEFAULT '',
    email TEXT,
    password TEXT,
    token TEXT,
    cookie_secret TEXT,
    lock_secret TEXT,
    password_reset_secret TEXT,
    password_reset_date TEXT,
    mail_error TEXT,
    primary_team_id INTEGER,
    archived INTEGER NOT NULL DEFAULT 0,
    deleted INTEGER NOT NULL DEFAULT 0
);

-- One live user per (user type, key); a user marked deleted frees its key.
CREATE UNIQUE INDEX IF NOT EXISTS users_live_key ON users (user_type, user_key) WHERE deleted = 0;

CREATE TABLE IF NOT EXISTS server_roles (
    role_id INTEGER PRIMARY KEY AUTOINCREMENT,
    name TEXT NOT NULL,
    is_default INTEGER NOT NULL DEFAULT 0,
    operations TEXT NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS server_role_users (
    role_id INTEGER NOT NULL,
    user_id INTEGER NOT NULL,
    PRIMARY KEY (role_id, user_id)
);

CREATE TABLE IF NOT EXISTS teams (
    team_id INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE IF NOT EXISTS team_members (
    team_id INTEGER NOT NULL,
    user_id INTEGER NOT NULL,
    is_manager INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (team_id, user_id)
);

CREATE TABLE IF NOT EXISTS leaves (
    leave_id INTEGER PRIMARY KEY AUTOINCREMENT,
    user_id INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS leave_types (
    leave_type_id INTEGER PRIMARY KEY AUTOINCREMENT,
    tenant_id INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS annual_leaves (
    annual_leave_id INTEGER PRIMARY KEY AUTOINCREMENT,
    user_id INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS notifications (
    notification_id INTEGER PRIMARY KEY AUTOINCREMENT,
    user_id INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS tag_combination_lists (
    tag_combination_list_id INTEGER PRIMARY KEY AUTOINCREMENT,
    tenant_id INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS assignments (
    assignment_id INTEGER PRIMARY KEY AUTOINCREMENT,
    tenant_id INTEGER NOT NULL DEFAULT 0,
    user_id INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS timelines (
    timeline_key TEXT PRIMARY KEY,
    owner_id INTEGER NOT NULL,
    schema_name TEXT NOT NULL,
    display_name TEXT,
    updated_utc_time TEXT NOT NULL,
    current_change_id INTEGER NOT NULL DEFAULT 0,
    version TEXT,
    device_display_name TEXT
);

CREATE TABLE IF NOT EXISTS tags (
    timeline_key TEXT NOT NULL,
    start_time TEXT NOT NULL,
    end_time TEXT NOT NULL,
    tags TEXT NOT NULL
);

-- The first user created (id 1) is the administrator; "Users" is the default role.
INSERT INTO server_role_users (role_id, user_id) SELECT 1, 1 WHERE NOT EXISTS (SELECT 1 FROM server_roles);
INSERT OR IGNORE INTO server_roles (role_id, name, is_default, operations) VALUES
    (1, 'Administrators', 0, 'ViewLicensing,ServerPersonalSettingsEdit,ServerAdminEdit,UpdateMyTimelines,SeeOtherUsers'),
    (2, 'Users', 1, 'UpdateMyTimelines');
